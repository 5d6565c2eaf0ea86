/*
 * Holds the launcher's user settings: window behaviour flags, the transparency kind, background
 * opacity, icon size preset and hotkey configuration, with enums for dock edges, transparency
 * kinds and icon sizes. ApplyAutoStart copies the AutoStart flag into the current user's Windows
 * Run registry key, so it should be called after that flag changes for the change to take effect
 * at sign-in.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using System.Windows;
using WinFormsApp = System.Windows.Forms.Application;

namespace QuickLauncher
{
    /// <summary>
    /// ランチャー全体の設定情報を保持するクラス。
    /// ホットキー・アイコンサイズ・各種フラグ・不透明度などを含む。
    /// </summary>
    public class AppSettings
    {
        // 初期値
        // true=起動時にスタートアップ登録すること
        // false=手動で起動すること
        public bool AutoStart { get; set; } = false;

        // 初期値
        // true=ランチャーを最前面に表示すること
        // false=通常ウィンドウとして表示すること
        public bool Topmost { get; set; }

        // 初期値
        // true=フォーカスが外れたら自動的にウィンドウを隠すこと
        // false=常に表示しておくこと
        public bool AutoHide { get; set; } = false;

        // 透過の種類
        public TransparencyType TransparencyType { get; set; }

        // 初期値
        // 背景（をTab部分）の不透明度
        public byte AcrylicOpacity { get; set; } = 180; // 背景（タブ部分）の不透明度

        // 初期値
        // true=グローバルホットキー競合時に通知して回避
        // false=グローバルホットキー競合時に通知せず回避
        public bool HotKeyConflictWarning { get; set; } = true;

        // 初期値
        public IconSizePreset IconSize { get; set; } = IconSizePreset.Standard;

        // ホットキー
        public HotKeyConfig HotKey { get; set; } = new HotKeyConfig();

        // 按 AutoStart 写入或删除注册表 Run 项
        public void ApplyAutoStart()
        {
            // CreateSubKey opens the Run key for writing and creates it if it is absent; the using
            // declaration releases the key handle when the method returns.
            using var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            // The executable path is wrapped in quotes so that a path containing spaces is read as
            // one command; deleting with false does not throw when the value is already absent, so
            // disabling twice is harmless.
            if (AutoStart)
                key.SetValue("QuickLauncher", $"\"{WinFormsApp.ExecutablePath}\"");
            else
                key.DeleteValue("QuickLauncher", false);
        }
    }

    // 停靠边缘枚举
    public enum DockEdge
    {
        None,
        Left,
        Right,
        Top
    }

    // 透明效果类型枚举
    public enum TransparencyType
    {
        None,
        Acrylic,  // 亚克力
        Glass     // 玻璃效果
    }
    
    // 图标大小枚举
    public enum IconSizePreset
    {
        Small,
        Standard,
        Large
    }
}
