using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuickLauncher
{
    /// <summary>
    /// 启动器主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string TabsFile = "tabs.json";
        private const string ShortcutsFile = "shortcuts.json";
        private const string SettingsFile = "settings.json";

        // 配置文件所在目录，与 ConfigManager.BackupCurrentConfig 备份的目录相同
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        private List<TabInfo> tabs;
        private List<ShortcutInfo> shortcuts;
        private AppSettings settings;

        public MainWindow()
        {
            InitializeComponent();

            tabs = Load<List<TabInfo>>(TabsFile);
            shortcuts = Load<List<ShortcutInfo>>(ShortcutsFile);
            settings = Load<AppSettings>(SettingsFile);

            // 没有任何分组时创建默认分组
            if (tabs.Count == 0)
            {
                tabs.Add(new TabInfo { Id = Guid.NewGuid().ToString(), Name = "默认", Order = 0 });
                Save(TabsFile, tabs);
            }

            RefreshTabs();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowStyleHelper.DisableMaximize(this);
        }

        /// <summary>
        /// 显示并激活窗口（再次启动程序时调用）
        /// </summary>
        public void RestoreWindow()
        {
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        private static T Load<T>(string fileName) where T : new()
        {
            string path = Path.Combine(BaseDirectory, fileName);
            // 文件不存在时使用默认值
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        private static void Save<T>(string fileName, T value)
        {
            File.WriteAllText(Path.Combine(BaseDirectory, fileName), JsonSerializer.Serialize(value, JsonOptions));
        }

        /// <summary>
        /// 快捷方式是否属于该分组（TabId 为空时属于第一个分组）
        /// </summary>
        private bool IsInTab(ShortcutInfo shortcut, TabInfo tab)
        {
            return shortcut.TabId == tab.Id
                || (string.IsNullOrEmpty(shortcut.TabId) && tab == tabs.OrderBy(t => t.Order).First());
        }

        /// <summary>
        /// 重新生成所有分组页及其快捷方式
        /// </summary>
        private void RefreshTabs(TabInfo? selectedTab = null)
        {
            selectedTab ??= (tabControl.SelectedItem as TabItem)?.Tag as TabInfo;
            tabControl.Items.Clear();

            foreach (var tab in tabs.OrderBy(t => t.Order))
            {
                var panel = new WrapPanel();
                foreach (var shortcut in shortcuts.Where(s => IsInTab(s, tab)).OrderBy(s => s.Order))
                {
                    panel.Children.Add(CreateShortcutButton(shortcut));
                }

                var item = new TabItem
                {
                    Header = tab.Name,
                    Tag = tab,
                    Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
                };
                tabControl.Items.Add(item);
                if (tab == selectedTab)
                {
                    tabControl.SelectedItem = item;
                }
            }

            if (tabControl.SelectedIndex < 0)
            {
                tabControl.SelectedIndex = 0;
            }
        }

        private Button CreateShortcutButton(ShortcutInfo shortcut)
        {
            int iconSize = settings.IconSize switch
            {
                IconSizePreset.Small => 32,
                IconSizePreset.Large => 64,
                _ => 48
            };

            var content = new StackPanel();
            content.Children.Add(new Image { Source = GetIcon(shortcut), Width = iconSize, Height = iconSize });
            content.Children.Add(new TextBlock
            {
                Text = shortcut.Name,
                MaxWidth = iconSize + 32,
                TextAlignment = TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            });

            var button = new Button { Content = content, Tag = shortcut, Margin = new Thickness(4), Padding = new Thickness(4) };
            button.Click += btnShortcut_Click;
            return button;
        }

        /// <summary>
        /// 取得快捷方式的图标；URL 或无法读取图标的路径返回 null
        /// </summary>
        private static ImageSource? GetIcon(ShortcutInfo shortcut)
        {
            try
            {
                string path = string.IsNullOrEmpty(shortcut.IconPath) ? shortcut.TargetPath : shortcut.IconPath;
                using var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
                return icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
                return null;
            }
        }

        private void btnShortcut_Click(object sender, RoutedEventArgs e)
        {
            var shortcut = (ShortcutInfo)((Button)sender).Tag;
            try
            {
                var startInfo = shortcut.IsUrl
                    ? new ProcessStartInfo { FileName = shortcut.TargetPath, UseShellExecute = true }
                    : new ProcessStartInfo
                    {
                        FileName = shortcut.TargetPath,
                        Arguments = shortcut.Arguments ?? "",
                        WorkingDirectory = shortcut.WorkingDirectory,
                        UseShellExecute = true
                    };
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"启动失败：{ex.Message}", "错误",
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
