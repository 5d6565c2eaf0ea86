/*
 * Records a global hotkey as a modifier bitmask plus a virtual-key code. Focusing the input box
 * while it is enabled starts recording. PreviewKeyDown reads the held modifiers from Keyboard,
 * ignores bare modifier and Escape presses, and requires at least one modifier. It then stores the
 * pair and clears focus, which ends recording through LostFocus. OK builds a new HotKeyConfig from
 * the checkbox and the stored pair, but rejects an enabled dialog with no key.
 */
using System.Windows;
using System.Windows.Input;

namespace QuickLauncher
{
    /// <summary>
    /// 热键配置窗口
    /// </summary>
    public partial class HotKeyDialog : Window
    {
        /// <summary>
        /// Holds the passed-in config until OK replaces it with a new object. After Cancel, callers
        /// see the original instance or a fresh default.
        /// </summary>
        public HotKeyConfig HotKeyConfig { get; private set; } = new HotKeyConfig();
        
        /// <summary>
        /// Working copy of the chosen combination, where a key code of 0 means nothing has been
        /// chosen. Without an existing config, both fields start at 0 rather than at HotKeyConfig's
        /// defaults.
        /// </summary>
        private uint currentModifiers;
        private uint currentKeyCode;
        private bool isRecording = false;

        public HotKeyDialog(HotKeyConfig? existingConfig = null)
        {
            InitializeComponent();
            
            // 初始化为现有配置
            if (existingConfig != null)
            {
                HotKeyConfig = existingConfig;
                chkEnable.IsChecked = existingConfig.Enabled;
                currentModifiers = existingConfig.Modifiers;
                currentKeyCode = existingConfig.KeyCode;
                UpdateHotKeyDisplay();
            }
            
            // Runs after the key fields are set, so an enabled box shows this config's
            // combination.
            UpdateInputState();
        }

        /// <summary>
        /// 启用/禁用复选框改变
        /// </summary>
        private void chkEnable_CheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateInputState();
        }

        /// <summary>
        /// 更新输入框状态
        /// </summary>
        private void UpdateInputState()
        {
            bool isEnabled = chkEnable.IsChecked == true;
            txtHotKey.IsEnabled = isEnabled;
            // The border is dimmed to half opacity while the hotkey is disabled.
            hotKeyInputBorder.Opacity = isEnabled ? 1.0 : 0.5;
            
            if (!isEnabled)
            {
                txtHotKey.Text = "（已禁用）";
            }
            else if (currentKeyCode == 0)
            {
                txtHotKey.Text = "点击此处设置快捷键";
            }
            else
            {
                UpdateHotKeyDisplay();
            }
        }

        /// <summary>
        /// 更新热键显示
        /// </summary>
        private void UpdateHotKeyDisplay()
        {
            // The throwaway config forces Enabled to true because GetFullHotKeyText returns the
            // not-set text for disabled configs. A key code of 0 still shows that text.
            var tempConfig = new HotKeyConfig
            {
                Enabled = true,
                Modifiers = currentModifiers,
                KeyCode = currentKeyCode
            };
            
            txtHotKey.Text = tempConfig.GetFullHotKeyText();
        }

        /// <summary>
        /// 输入框获得焦点，开始录制
        /// </summary>
        private void txtHotKey_GotFocus(object sender, RoutedEventArgs e)
        {
            // Recording never starts while the hotkey is disabled, so key presses in the box are
            // not captured.
            if (chkEnable.IsChecked != true)
                return;
                
            isRecording = true;
            txtHotKey.Text = "请按下快捷键组合...";
            txtWarning.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 输入框失去焦点
        /// </summary>
        private void txtHotKey_LostFocus(object sender, RoutedEventArgs e)
        {
            isRecording = false;
            
            // 如果没有设置，显示提示
            if (chkEnable.IsChecked == true)
            {
                // Replaces the "press keys" prompt with the stored combination, or with the
                // not-set text if nothing was recorded.
                UpdateHotKeyDisplay();
            }
        }

        /// <summary>
        /// 捕获按键
        /// </summary>
        private void txtHotKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!isRecording)
                return;

            // Marking the event handled keeps the pressed keys from being typed into the text box.
            e.Handled = true;

            // 获取修饰键
            uint modifiers = HotKeyHelper.MOD_NONE;
            
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                modifiers |= HotKeyHelper.MOD_CONTROL;
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                modifiers |= HotKeyHelper.MOD_ALT;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                modifiers |= HotKeyHelper.MOD_SHIFT;
            if (Keyboard.IsKeyDown(Key.LWin) || Keyboard.IsKeyDown(Key.RWin))
                modifiers |= HotKeyHelper.MOD_WIN;

            // 获取实际按键（排除修饰键本身）
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            
            // 如果只按了修饰键，继续等待
            if (key == Key.LeftCtrl || key == Key.RightCtrl ||
                key == Key.LeftAlt || key == Key.RightAlt ||
                key == Key.LeftShift || key == Key.RightShift ||
                key == Key.LWin || key == Key.RWin)
            {
                // Returning here leaves recording active until a non-modifier key arrives.
                return;
            }

            // 忽略 Escape 键（用于取消）
            if (key == Key.Escape)
            {
                // Escape neither records a combination nor ends recording.
                return;
            }

            // Alt combinations arrive as Key.System with the real key in SystemKey, which is why
            // the key was swapped above. This converts the WPF Key to the Win32 virtual-key code
            // that RegisterHotKey and GetKeyText use; for example, Key.Q gives 0x51.
            uint vk = (uint)KeyInterop.VirtualKeyFromKey(key);

            // 检查是否有修饰键
            if (modifiers == HotKeyHelper.MOD_NONE)
            {
                // A rejected press keeps the previous combination and leaves recording on.
                txtWarning.Text = "请至少使用一个修饰键（Ctrl、Alt、Shift 或 Win）";
                txtWarning.Visibility = Visibility.Visible;
                return;
            }

            // 保存配置
            currentModifiers = modifiers;
            currentKeyCode = vk;
            // The focus clear that follows raises LostFocus, which stops recording and redraws the
            // same text.
            UpdateHotKeyDisplay();
            txtWarning.Visibility = Visibility.Collapsed;
            
            // 清除焦点
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A disabled dialog may return a zero key; only an enabled one must have a key.
            if (chkEnable.IsChecked == true && currentKeyCode == 0)
            {
                txtWarning.Text = "请设置一个快捷键";
                txtWarning.Visibility = Visibility.Visible;
                return;
            }
            
            // A new object is created rather than editing the passed-in one, so the caller's
            // config stays unchanged until the caller adopts this one.
            HotKeyConfig = new HotKeyConfig
            {
                Enabled = chkEnable.IsChecked == true,
                Modifiers = currentModifiers,
                KeyCode = currentKeyCode
            };
            
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
