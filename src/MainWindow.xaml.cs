/*
 * Runs the launcher's main window. It loads groups, shortcuts and settings from JSON files next to
 * the executable, shows one tab page per group, and shows one button per shortcut inside each
 * page. Every edit follows the same cycle: change the in-memory lists, call Save on the affected
 * file, then call RefreshTabs, which throws away and rebuilds all pages so the UI matches the
 * lists. Settings are pushed out through ApplySettings, ApplyHotKey and ApplyTransparency. Drag
 * and drop on the tab control either reorders groups (a TabInfo payload) or adds dropped files,
 * folders or http/https links to the selected group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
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
        /// <summary>
        /// These names are relative; Load and Save combine them with BaseDirectory, so the data
        /// sits beside the executable whatever the process working directory is.
        /// </summary>
        private const string TabsFile = "tabs.json";
        private const string ShortcutsFile = "shortcuts.json";
        private const string SettingsFile = "settings.json";

        // 配置文件所在目录，与 ConfigManager.BackupCurrentConfig 备份的目录相同
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Only affects how the saved files are formatted; Load deserializes with default options.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>
        /// Import and MoveTab replace this list with a new instance, so handlers must read the
        /// field when they run rather than keep an earlier reference.
        /// </summary>
        private List<TabInfo> tabs;
        private List<ShortcutInfo> shortcuts;
        private AppSettings settings;
        /// <summary>
        /// Created with the window but only usable after Initialize in OnSourceInitialized.
        /// </summary>
        private readonly HotKeyHelper hotKeyHelper = new HotKeyHelper();

        // 分组标签拖动
        private Point dragStartPoint;
        /// <summary>
        /// Set on mouse down over a tab header, then cleared when the button is released or once a
        /// drag starts, so one press starts at most one drag.
        /// </summary>
        private TabInfo? dragTab;
        /// <summary>
        /// Created lazily by ShowDragAdorner and set back to null by RemoveDragAdorner; null means
        /// no insertion line is shown.
        /// </summary>
        private TabDragAdorner? dragAdorner;

        public MainWindow()
        {
            InitializeComponent();

            // A missing file yields new T(), so a first run starts with empty lists and default
            // settings.
            tabs = Load<List<TabInfo>>(TabsFile);
            shortcuts = Load<List<ShortcutInfo>>(ShortcutsFile);
            settings = Load<AppSettings>(SettingsFile);

            // 没有任何分组时创建默认分组
            if (tabs.Count == 0)
            {
                // Shortcuts point to groups by this GUID string, not by name, so renaming a group
                // keeps its shortcuts.
                tabs.Add(new TabInfo { Id = Guid.NewGuid().ToString(), Name = "默认", Order = 0 });
                Save(TabsFile, tabs);
            }

            ApplySettings();
            // No page is selected yet, so RefreshTabs falls back to selecting the first group.
            RefreshTabs();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowStyleHelper.DisableMaximize(this);

            // 热键和透明效果需要窗口句柄
            hotKeyHelper.Initialize(this);
            hotKeyHelper.HotKeyPressed += hotKeyHelper_HotKeyPressed;
            ApplyHotKey();
            ApplyTransparency();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // 自己的对话框打开时不隐藏
            if (settings.AutoHide && OwnedWindows.Count == 0)
            {
                // Hiding keeps the window and its hot key registration alive; only OnClosed
                // disposes hotKeyHelper.
                Hide();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Releases the hot key helper before the base close handling finishes.
            hotKeyHelper.Dispose();
            base.OnClosed(e);
        }

        private void hotKeyHelper_HotKeyPressed()
        {
            // A window that is visible but not active, for example behind other windows, is
            // brought forward instead of hidden, so each press leaves the window either focused or
            // hidden.
            if (IsVisible && IsActive)
            {
                Hide();
            }
            else
            {
                RestoreWindow();
            }
        }

        /// <summary>
        /// 显示并激活窗口（再次启动程序时调用）
        /// </summary>
        public void RestoreWindow()
        {
            // Show comes first because a hidden window cannot be activated; a minimized window is
            // restored to Normal before Activate.
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        /// <summary>
        /// 应用置顶、开机启动，并使菜单的勾选与设置一致
        /// </summary>
        private void ApplySettings()
        {
            Topmost = settings.Topmost;
            // Called on every ApplySettings so the auto-start state follows settings.AutoStart
            // after a menu change or an import.
            settings.ApplyAutoStart();

            // Check marks are written back from settings so they also match after loading or
            // importing, not only after the user clicks them.
            menuTopmost.IsChecked = settings.Topmost;
            menuAutoHide.IsChecked = settings.AutoHide;
            menuAutoStart.IsChecked = settings.AutoStart;
            menuHotKeyConflictWarning.IsChecked = settings.HotKeyConflictWarning;
            menuIconSmall.IsChecked = settings.IconSize == IconSizePreset.Small;
            menuIconStandard.IsChecked = settings.IconSize == IconSizePreset.Standard;
            menuIconLarge.IsChecked = settings.IconSize == IconSizePreset.Large;
        }

        /// <summary>
        /// 注册设置中的全局热键；被占用时不注册，并按设置提醒
        /// </summary>
        private void ApplyHotKey()
        {
            // Always unregisters first, so disabling the key, changing it or failing the
            // availability check leaves no registration from the previous settings.
            hotKeyHelper.UnregisterHotKey();
            var hotKey = settings.HotKey;
            if (!hotKey.Enabled)
                return;

            // If the key is taken, nothing is registered and the hot key stays inactive until the
            // settings change; the warning only appears when HotKeyConflictWarning is on.
            if (HotKeyHelper.IsHotKeyAvailable(hotKey.Modifiers, hotKey.KeyCode))
            {
                hotKeyHelper.RegisterHotKey(hotKey.Modifiers, hotKey.KeyCode);
            }
            else if (settings.HotKeyConflictWarning)
            {
                MessageBox.Show($"快捷键 {hotKey.GetFullHotKeyText()} 已被其他程序占用！", "提示",
                              MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 开启或关闭亚克力效果；开启时窗口和分组区域的背景透明
        /// </summary>
        private void ApplyTransparency()
        {
            if (settings.TransparencyType == TransparencyType.Acrylic)
            {
                AcrylicHelper.EnableAcrylic(this, settings.AcrylicOpacity);
                ((HwndSource)PresentationSource.FromVisual(this)).CompositionTarget.BackgroundColor = Colors.Transparent;
                Background = Brushes.Transparent;
                tabControl.Background = Brushes.Transparent;
            }
            else
            {
                AcrylicHelper.DisableAcrylic(this);
                // ClearValue, rather than assigning a brush, lets the XAML or style value apply
                // again.
                ClearValue(BackgroundProperty);
                tabControl.ClearValue(BackgroundProperty);
            }
        }

        private static T Load<T>(string fileName) where T : new()
        {
            string path = Path.Combine(BaseDirectory, fileName);
            // 文件不存在时使用默认值
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        private static void Save<T>(string fileName, T value)
        {
            // Rewrites the whole file on each call; callers save after every change so the file
            // mirrors the in-memory state.
            File.WriteAllText(Path.Combine(BaseDirectory, fileName), JsonSerializer.Serialize(value, JsonOptions));
        }

        /// <summary>
        /// 快捷方式是否属于该分组（TabId 为空时属于第一个分组）
        /// </summary>
        private bool IsInTab(ShortcutInfo shortcut, TabInfo tab)
        {
            // Compares by reference. A shortcut with no TabId lands in the lowest-Order group:
            // with groups A (Order 0) and B (Order 1), it shows in A. First() requires tabs to
            // hold at least one group.
            return shortcut.TabId == tab.Id
                || (string.IsNullOrEmpty(shortcut.TabId) && tab == tabs.OrderBy(t => t.Order).First());
        }

        /// <summary>
        /// 重新生成所有分组页及其快捷方式
        /// </summary>
        private void RefreshTabs(TabInfo? selectedTab = null)
        {
            // With no argument, the currently selected group's TabInfo instance is kept, so the
            // same group stays selected after the rebuild.
            selectedTab ??= (tabControl.SelectedItem as TabItem)?.Tag as TabInfo;
            // Every page is rebuilt, so context menus and drag handlers are attached afresh on
            // each call.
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
                    Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                    ContextMenu = CreateContextMenu(tab, ("新建分组", menuNewTab_Click), ("重命名分组", menuRenameTab_Click), ("删除分组", menuDeleteTab_Click))
                };
                item.PreviewMouseLeftButtonDown += tabItem_PreviewMouseLeftButtonDown;
                item.PreviewMouseMove += tabItem_PreviewMouseMove;
                tabControl.Items.Add(item);
                // Reference match: after an import the old selected instance is no longer in tabs,
                // so nothing matches here and the fallback below picks the first page.
                if (tab == selectedTab)
                {
                    tabControl.SelectedItem = item;
                }
            }

            // Covers the first load, and also a selected group that was deleted or replaced.
            if (tabControl.SelectedIndex < 0)
            {
                tabControl.SelectedIndex = 0;
            }
        }

        private Button CreateShortcutButton(ShortcutInfo shortcut)
        {
            // Small gives 32, Large gives 64, and Standard or any other value gives 48. The
            // caption's MaxWidth is the icon size plus 32, for example 80 at the standard size.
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

            var button = new Button
            {
                Content = content,
                Tag = shortcut,
                Margin = new Thickness(4),
                Padding = new Thickness(4),
                ContextMenu = CreateContextMenu(shortcut, ("删除", menuDeleteShortcut_Click))
            };
            button.Click += btnShortcut_Click;
            return button;
        }

        /// <summary>
        /// 创建右键菜单，菜单项的 Tag 为所属的分组或快捷方式
        /// </summary>
        private static ContextMenu CreateContextMenu(object tag, params (string Header, RoutedEventHandler Click)[] items)
        {
            var menu = new ContextMenu();
            foreach (var (header, click) in items)
            {
                var menuItem = new MenuItem { Header = header, Tag = tag };
                menuItem.Click += click;
                menu.Items.Add(menuItem);
            }
            return menu;
        }

        /// <summary>
        /// 取得快捷方式的图标；URL 或无法读取图标的路径返回 null
        /// </summary>
        private static ImageSource? GetIcon(ShortcutInfo shortcut)
        {
            try
            {
                // A non-empty IconPath overrides the target as the icon source.
                string path = string.IsNullOrEmpty(shortcut.IconPath) ? shortcut.TargetPath : shortcut.IconPath;
                // Any exception, for example for a path that does not exist, is swallowed below,
                // leaving the button with only its caption.
                using var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
                // The BitmapSource is created while the Icon is still alive, before the using
                // declaration disposes it.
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
                // UseShellExecute lets URLs, documents and folders open in their associated
                // program. Only file targets pass arguments (null becomes "") and a working
                // directory.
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

        private void menuSetting_Click(object sender, RoutedEventArgs e)
        {
            // Copies all four check states at once, so one handler can serve every toggle item.
            settings.Topmost = menuTopmost.IsChecked;
            settings.AutoHide = menuAutoHide.IsChecked;
            settings.AutoStart = menuAutoStart.IsChecked;
            settings.HotKeyConflictWarning = menuHotKeyConflictWarning.IsChecked;
            Save(SettingsFile, settings);
            ApplySettings();
        }

        private void menuIconSize_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's Tag must hold an IconSizePreset, or the cast throws. RefreshTabs
            // is needed because each button fixes its icon size when it is created.
            settings.IconSize = (IconSizePreset)((MenuItem)sender).Tag;
            Save(SettingsFile, settings);
            ApplySettings();
            RefreshTabs();
        }

        private void menuHotKey_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new HotKeyDialog(settings.HotKey) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                // Settings only change when the dialog returns true; cancelling leaves the current
                // hot key untouched.
                settings.HotKey = dialog.HotKeyConfig;
                Save(SettingsFile, settings);
                ApplyHotKey();
            }
        }

        private void menuAcrylic_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AcrylicDialog(settings.TransparencyType == TransparencyType.Acrylic, settings.AcrylicOpacity, this) { Owner = this };
            // 对话框直接在本窗口上预览，取消时由对话框恢复
            if (dialog.ShowDialog() == true)
            {
                settings.TransparencyType = dialog.EnableAcrylic ? TransparencyType.Acrylic : TransparencyType.None;
                settings.AcrylicOpacity = dialog.AcrylicOpacity;
                Save(SettingsFile, settings);
                ApplyTransparency();
            }
        }

        private void menuExport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "配置文件 (*.json)|*.json" };
            // Short-circuit: ExportConfig only runs after the user confirms a file, and the
            // message only appears when it reports success.
            if (dialog.ShowDialog(this) == true && ConfigManager.ExportConfig(dialog.FileName, tabs, shortcuts, settings))
            {
                MessageBox.Show("配置已导出！", "提示",
                              MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void menuImport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "配置文件 (*.json)|*.json" };
            if (dialog.ShowDialog(this) != true)
                return;

            // ConfigManager 自己提示读取和校验的错误
            var data = ConfigManager.ImportConfig(dialog.FileName);
            if (data == null || !ConfigManager.ValidateConfig(data))
                return;

            // The backup is made before anything is overwritten; if it fails, neither the files
            // nor the in-memory state change.
            if (!ConfigManager.BackupCurrentConfig(BaseDirectory))
            {
                MessageBox.Show("备份当前配置失败，未导入配置！", "错误",
                              MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // All three parts are replaced and saved together. Then all three appliers run,
            // because any setting may differ from the current one.
            tabs = data.Tabs;
            shortcuts = data.Shortcuts;
            settings = data.Settings;
            Save(TabsFile, tabs);
            Save(ShortcutsFile, shortcuts);
            Save(SettingsFile, settings);

            ApplySettings();
            ApplyHotKey();
            ApplyTransparency();
            RefreshTabs();
            MessageBox.Show("配置已导入！", "提示",
                          MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void menuDeleteShortcut_Click(object sender, RoutedEventArgs e)
        {
            // Removes by reference using the instance stored in the menu item's Tag.
            shortcuts.Remove((ShortcutInfo)((MenuItem)sender).Tag);
            Save(ShortcutsFile, shortcuts);
            RefreshTabs();
        }

        private void menuNewTab_Click(object sender, RoutedEventArgs e)
        {
            // InputBox returns an empty string on cancel; after Trim, a whitespace-only name is
            // treated the same way and nothing is created.
            string name = Microsoft.VisualBasic.Interaction.InputBox("请输入分组名称：", "新建分组", "").Trim();
            if (name.Length == 0)
                return;

            // Puts the group after the current highest Order: with orders 0 and 2 it gets 3.
            // RefreshTabs(tab) then selects the new group.
            var tab = new TabInfo { Id = Guid.NewGuid().ToString(), Name = name, Order = tabs.Max(t => t.Order) + 1 };
            tabs.Add(tab);
            Save(TabsFile, tabs);
            RefreshTabs(tab);
        }

        private void menuRenameTab_Click(object sender, RoutedEventArgs e)
        {
            var tab = (TabInfo)((MenuItem)sender).Tag;
            string name = Microsoft.VisualBasic.Interaction.InputBox("请输入新的分组名称：", "重命名分组", tab.Name).Trim();
            if (name.Length == 0)
                return;

            // Changes the shared TabInfo in place; its Id is unchanged, so its shortcuts stay with
            // it.
            tab.Name = name;
            Save(TabsFile, tabs);
            RefreshTabs();
        }

        private void menuDeleteTab_Click(object sender, RoutedEventArgs e)
        {
            var tab = (TabInfo)((MenuItem)sender).Tag;
            // 至少保留一个分组
            if (tabs.Count <= 1)
                return;

            if (MessageBox.Show($"确定要删除分组“{tab.Name}”及其中的快捷方式吗？", "确认",
                              MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Shortcuts are removed while the group is still in tabs. So if it is the lowest-Order
            // group, shortcuts with no TabId are deleted too.
            shortcuts.RemoveAll(s => IsInTab(s, tab));
            tabs.Remove(tab);
            Save(ShortcutsFile, shortcuts);
            Save(TabsFile, tabs);
            RefreshTabs();
        }

        private void tabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events fire before the TabItem handles the click; the start point is taken
            // in window coordinates, the same ones used by the move handler.
            dragStartPoint = e.GetPosition(this);
            dragTab = (TabInfo)((TabItem)sender).Tag;
        }

        private void tabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // 松开按键后不再拖动
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragTab = null;
            }
            else if (dragTab != null && Math.Abs(e.GetPosition(this).X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance)
            {
                var tab = dragTab;
                // Cleared before DoDragDrop, which blocks until the drop ends, so the move events
                // raised meanwhile cannot start a second drag.
                dragTab = null;
                DragDrop.DoDragDrop((TabItem)sender, tab, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// 计算分组拖放的插入位置及指示线的 X 坐标；不在标签栏上时返回 -1
        /// </summary>
        private int GetTabDropIndex(DragEventArgs e, out double x)
        {
            var items = tabControl.Items.Cast<TabItem>().ToList();
            x = 0;
            // Only the first header's vertical span is tested, treating the header strip as one
            // row of that height.
            double y = e.GetPosition(items[0]).Y;
            if (y < 0 || y > items[0].ActualHeight)
                return -1;

            for (int i = 0; i < items.Count; i++)
            {
                // Returns the first header whose midpoint lies right of the pointer. With 100-wide
                // headers at 0, 100 and 200 and the pointer at 130, header 0 gives 130, which is
                // not below 50, and header 1 gives 30, which is, so the result is 1 with x = 100.
                if (e.GetPosition(items[i]).X < items[i].ActualWidth / 2)
                {
                    x = items[i].TranslatePoint(new Point(0, 0), tabControl).X;
                    return i;
                }
            }

            var last = items[items.Count - 1];
            // Past every midpoint, the index is Count and the line goes at the right edge of the
            // last header.
            x = last.TranslatePoint(new Point(last.ActualWidth, 0), tabControl).X;
            return items.Count;
        }

        private void ShowDragAdorner(double x)
        {
            if (dragAdorner == null)
            {
                var indicator = new System.Windows.Shapes.Rectangle { Width = 2, Height = 16, Fill = Brushes.DodgerBlue };
                // The adorner is not hit-testable, so it does not take drag events away from the
                // tab control underneath. It is built once and then only moved.
                dragAdorner = new TabDragAdorner(tabControl, indicator) { IsHitTestVisible = false };
                AdornerLayer.GetAdornerLayer(tabControl).Add(dragAdorner);
            }
            dragAdorner.UpdatePosition(x, 0);
        }

        private void RemoveDragAdorner()
        {
            if (dragAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(tabControl).Remove(dragAdorner);
                dragAdorner = null;
            }
        }

        private void tabControl_DragOver(object sender, DragEventArgs e)
        {
            // Defaults to None, so only a group over the header strip (Move) or files and text
            // (Copy) are accepted.
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(typeof(TabInfo)))
            {
                if (GetTabDropIndex(e, out double x) >= 0)
                {
                    ShowDragAdorner(x);
                    e.Effects = DragDropEffects.Move;
                }
                else
                {
                    // Over a page body, a group payload is refused and the insertion line is
                    // removed.
                    RemoveDragAdorner();
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }

        private void tabControl_DragLeave(object sender, DragEventArgs e)
        {
            RemoveDragAdorner();
        }

        private void tabControl_Drop(object sender, DragEventArgs e)
        {
            // Removed first, whatever the payload is.
            RemoveDragAdorner();
            if (e.Data.GetData(typeof(TabInfo)) is TabInfo tab)
            {
                int index = GetTabDropIndex(e, out _);
                if (index >= 0)
                {
                    MoveTab(tab, index);
                }
            }
            else if (tabControl.SelectedItem is TabItem { Tag: TabInfo selectedTab })
            {
                AddDroppedShortcuts(e.Data, selectedTab);
            }
        }

        /// <summary>
        /// 把分组移到 index 之前，并重新编号 Order
        /// </summary>
        private void MoveTab(TabInfo tab, int index)
        {
            // Example: with groups A, B, C, D, dropping A (old index 0) at index 3, just before D,
            // removes A to give B, C, D. Since 3 > 0, A is inserted at 2, giving B, C, A, D. Index
            // Count inserts at the end.
            var ordered = tabs.OrderBy(t => t.Order).ToList();
            int oldIndex = ordered.IndexOf(tab);
            ordered.RemoveAt(oldIndex);
            ordered.Insert(index > oldIndex ? index - 1 : index, tab);
            // Renumbers to 0..n-1, closing any gaps left by deletes or imports.
            for (int i = 0; i < ordered.Count; i++)
            {
                ordered[i].Order = i;
            }

            tabs = ordered;
            Save(TabsFile, tabs);
            RefreshTabs(tab);
        }

        /// <summary>
        /// 把拖入的文件、文件夹或网址添加到分组末尾
        /// </summary>
        private void AddDroppedShortcuts(IDataObject data, TabInfo tab)
        {
            // The next Order is one past the group's highest: an empty group gives -1 + 1 = 0.
            // Shortcuts with no TabId count for the first group, because IsInTab does.
            int order = shortcuts.Where(s => IsInTab(s, tab)).Select(s => s.Order).DefaultIfEmpty(-1).Max() + 1;

            if (data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                foreach (string path in paths)
                {
                    shortcuts.Add(new ShortcutInfo
                    {
                        Name = Directory.Exists(path) ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path),
                        TargetPath = path,
                        WorkingDirectory = Path.GetDirectoryName(path) ?? "",
                        Order = order++,
                        TabId = tab.Id
                    });
                }
            }
            else if (data.GetData(DataFormats.Text) is string text
                     && Uri.TryCreate(text.Trim(), UriKind.Absolute, out Uri? uri)
                     && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                shortcuts.Add(new ShortcutInfo { Name = uri.Host, TargetPath = uri.OriginalString, IsUrl = true, Order = order, TabId = tab.Id });
            }
            else
            {
                // Skips saving and refreshing when the drop held nothing usable.
                return;
            }

            Save(ShortcutsFile, shortcuts);
            RefreshTabs();
        }
    }
}
