/*
 * Edits an acrylic on/off flag and a 0–255 opacity byte, and applies each change live to an
 * optional preview window through AcrylicHelper. The constructor keeps the starting values so that
 * Cancel can put the preview back. OK copies the control state into EnableAcrylic and
 * AcrylicOpacity, which the caller reads once DialogResult is true.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuickLauncher
{
    public partial class AcrylicDialog : Window
    {
        /// <summary>
        /// These hold the starting values and are used only to restore the preview on Cancel. The
        /// public properties change as the user edits.
        /// </summary>
        private bool originalEnabled;
        private byte originalOpacity;
        private Window targetWindow;

        public bool EnableAcrylic { get; private set; }
        public byte AcrylicOpacity { get; private set; }

        public AcrylicDialog(bool enabled, byte opacity, Window previewWindow = null)
        {
            this.originalEnabled = enabled;
            this.originalOpacity = opacity;
            this.EnableAcrylic = enabled;
            this.AcrylicOpacity = opacity;
            // This may be null. In that case every preview call is skipped and only the properties
            // change.
            this.targetWindow = previewWindow;
            
            InitializeComponent();
            
            // 设置初始状态
            chkEnableAcrylic.IsChecked = enabled;
            sliderOpacity.Value = opacity;
            sliderPanel.IsEnabled = enabled;
            
            // 更新文本
            UpdateOpacityText(opacity);
            
            // 立即应用初始预览
            if (enabled && targetWindow != null)
            {
                AcrylicHelper.EnableAcrylic(targetWindow, opacity);
            }
        }

        private void chkEnableAcrylic_CheckedChanged(object sender, RoutedEventArgs e)
        {
            bool isChecked = chkEnableAcrylic.IsChecked == true;
            sliderPanel.IsEnabled = isChecked;
            this.EnableAcrylic = isChecked;
            
            // 实时预览
            if (targetWindow != null)
            {
                if (isChecked)
                {
                    // This reads the slider directly and casts it to byte, which truncates: a
                    // value of 127.6 becomes 127.
                    AcrylicHelper.EnableAcrylic(targetWindow, (byte)sliderOpacity.Value);
                }
                else
                {
                    AcrylicHelper.DisableAcrylic(targetWindow);
                }
            }
        }

        /// <summary>
        /// The integer cast truncates. For example, 200 gives 200/255*100 = 78.43, which is shown
        /// as 78%, and 255 gives 100%.
        /// </summary>
        private void UpdateOpacityText(byte value)
        {
            // 将 0-255 转换为 0-100% 显示
            int percent = (int)((value / 255.0) * 100);
            txtOpacityValue.Text = $"当前不透明度：{percent}%（推荐 50%-80%）";
        }

        private void sliderOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The handler can run before both named controls are assigned, for example when the
            // slider value is first set while the window is still loading.
            if (sliderOpacity == null || txtOpacityValue == null) return;
            
            byte newValue = (byte)sliderOpacity.Value;
            this.AcrylicOpacity = newValue;
            UpdateOpacityText(newValue);
            
            // 实时预览不透明度变化
            if (targetWindow != null && this.EnableAcrylic)
            {
                // This re-applies the whole accent with the new opacity. It runs only while the
                // checkbox is on, so dragging the slider never turns the effect on.
                AcrylicHelper.EnableAcrylic(targetWindow, newValue);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.EnableAcrylic = chkEnableAcrylic.IsChecked == true;
            this.AcrylicOpacity = (byte)sliderOpacity.Value;
            
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // 恢复原始设置
            if (targetWindow != null)
            {
                // The restore uses the starting fields rather than the properties, because by now
                // the properties hold the user's edits.
                if (originalEnabled)
                {
                    AcrylicHelper.EnableAcrylic(targetWindow, originalOpacity);
                }
                else
                {
                    AcrylicHelper.DisableAcrylic(targetWindow);
                }
            }
            
            this.DialogResult = false;
            this.Close();
        }
    }
}
