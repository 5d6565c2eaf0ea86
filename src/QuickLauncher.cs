/*
 * Wraps user32 calls for window chrome and global hotkeys. WindowStyleHelper clears the
 * maximize-box bit from a window's style. AcrylicHelper marshals an accent policy into unmanaged
 * memory and passes it to SetWindowCompositionAttribute to turn the acrylic blur on or off.
 * HotKeyHelper registers one hotkey under a fixed id and raises HotKeyPressed when the window's
 * message hook sees WM_HOTKEY with that id. HotKeyConfig holds the enabled flag, modifier bitmask
 * and virtual-key code, and turns them into display text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace QuickLauncher {

    #region WindowStyleHelper
    public static class WindowStyleHelper
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Needs a window whose handle has been created. The read-modify-write keeps every other
        /// style bit, so a style with 0x10000 set loses only that bit.
        /// </summary>
        public static void DisableMaximize(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            var style = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, style & ~WS_MAXIMIZEBOX);
        }
    }
    #endregion

    #region AcrylicHelper Class
    /// <summary>
    /// Acrylic 效果辅助类
    /// </summary>
    public static class AcrylicHelper
    {
        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);
        private enum AccentState
        {
            ACCENT_DISABLED = 0,
            ACCENT_ENABLE_GRADIENT = 1,
            ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
            ACCENT_ENABLE_BLURBEHIND = 3,
            ACCENT_ENABLE_ACRYLICBLURBEHIND = 4
        }

        private enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }

        private struct WindowCompositionAttributeData
        {
            public WindowCompositionAttribute Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        private struct AccentPolicy
        {
            public AccentState AccentState;
            public uint AccentFlags;
            public uint GradientColor;
            public uint AnimationId;
        }

        /// <summary>
        /// Opacity goes into the top byte of GradientColor, over a fixed 0x202020 tint. For
        /// example, 200 (0xC8) gives 0xC8202020 and 0 gives 0x00202020. The call's return value is
        /// discarded, so a failure has no visible effect here.
        /// </summary>
        public static void EnableAcrylic(Window window, byte opacity = 200)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            var accent = new AccentPolicy
            {
                AccentState = AccentState.ACCENT_ENABLE_ACRYLICBLURBEHIND,
                AccentFlags = 0,
                GradientColor = (uint)opacity << 24 | 0x202020,
                AnimationId = 0
            };

            var accentStructSize = Marshal.SizeOf(accent);
            // The block is allocated for this call only and freed as soon as the call returns.
            // fDeleteOld is false because the freshly allocated block holds no earlier structure.
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            Marshal.StructureToPtr(accent, accentPtr, false);

            var data = new WindowCompositionAttributeData
            {
                Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                SizeOfData = accentStructSize,
                Data = accentPtr
            };

            _ = SetWindowCompositionAttribute(hwnd, ref data);
            Marshal.FreeHGlobal(accentPtr);
        }

        /// <summary>
        /// Uses the same marshalling as EnableAcrylic, but sets the accent state to disabled with
        /// no tint.
        /// </summary>
        public static void DisableAcrylic(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            var accent = new AccentPolicy
            {
                AccentState = AccentState.ACCENT_DISABLED,
                AccentFlags = 0,
                GradientColor = 0,
                AnimationId = 0
            };

            var accentStructSize = Marshal.SizeOf(accent);
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            Marshal.StructureToPtr(accent, accentPtr, false);

            var data = new WindowCompositionAttributeData
            {
                Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                SizeOfData = accentStructSize,
                Data = accentPtr
            };

            _ = SetWindowCompositionAttribute(hwnd, ref data);
            Marshal.FreeHGlobal(accentPtr);
        }
    }
    #endregion

    #region HotKeyHelper Class
    /// <summary>
    /// 全局热键辅助类
    /// </summary>
    public class HotKeyHelper : IDisposable
    {
        // 修饰键常量
        public const uint MOD_NONE = 0x0;
        public const uint MOD_ALT = 0x0001;
        public const uint MOD_CONTROL = 0x0002;
        public const uint MOD_SHIFT = 0x0004;
        public const uint MOD_WIN = 0x0008;

        /// <summary>
        /// Because the id is fixed, each instance holds at most one hotkey, and registering again
        /// replaces the previous one.
        /// </summary>
        private const int HOTKEY_ID = 9000;

        private IntPtr _windowHandle;
        private HwndSource? _source;
        /// <summary>
        /// Lets UnregisterHotKey release only a hotkey this instance actually registered.
        /// </summary>
        private bool _isRegistered = false;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// 初始化，需要在窗口句柄创建后调用
        /// </summary>
        public void Initialize(Window window)
        {
            // The handle is zero until the Win32 window exists. In that case the hook is attached
            // on SourceInitialized instead.
            _windowHandle = new WindowInteropHelper(window).Handle;
            
            // 如果句柄还未创建，等待窗口创建完成
            if (_windowHandle == IntPtr.Zero)
            {
                window.SourceInitialized += (s, e) =>
                {
                    _windowHandle = new WindowInteropHelper(window).Handle;
                    _source = HwndSource.FromHwnd(_windowHandle);
                    _source?.AddHook(HwndHook);
                };
            }
            else
            {
                _source = HwndSource.FromHwnd(_windowHandle);
                _source?.AddHook(HwndHook);
            }
        }

        /// <summary>
        /// 注册热键
        /// </summary>
        public bool RegisterHotKey(uint modifiers, uint keyCode)
        {
            // 先注销旧热键
            UnregisterHotKey();

            // Unregistering happens first, so a key code of 0 leaves no hotkey registered and
            // returns false.
            if (keyCode == 0)
            {
                return false;
            }

            // Returns false when the combination cannot be registered. Because SetLastError is on,
            // Marshal.GetLastWin32Error can report the reason.
            _isRegistered = RegisterHotKey(_windowHandle, HOTKEY_ID, modifiers, keyCode);
            return _isRegistered;
        }

        /// <summary>
        /// 注销热键
        /// </summary>
        public void UnregisterHotKey()
        {
            if (_isRegistered)
            {
                UnregisterHotKey(_windowHandle, HOTKEY_ID);
                _isRegistered = false;
            }
        }

        /// <summary>
        /// 热键按下事件
        /// </summary>
        public event Action? HotKeyPressed;

        /// <summary>
        /// 消息钩子
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_HOTKEY = 0x0312;

            // Only this instance's id is handled. Other messages pass through with handled left
            // false.
            if (msg == WM_HOTKEY && wParam.ToInt32() == HOTKEY_ID)
            {
                HotKeyPressed?.Invoke();
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            UnregisterHotKey();
            // Dispose can run more than once, because unregistering is guarded by _isRegistered
            // and _source is cleared.
            _source?.RemoveHook(HwndHook);
            _source = null;
        }

        /// <summary>
        /// 检查是否可以注册指定的热键
        /// </summary>
        public static bool IsHotKeyAvailable(uint modifiers, uint keyCode)
        {
            // 尝试注册并立即注销，看是否成功
            int testId = 9998;
            // The probe uses a separate id, 9998, so it does not collide with HOTKEY_ID. It
            // registers on the process's main window handle; when there is none the handle is
            // zero, and RegisterHotKey then ties the hotkey to the calling thread.
            var hwnd = Process.GetCurrentProcess().MainWindowHandle;
            
            if (hwnd == IntPtr.Zero)
            {
                hwnd = IntPtr.Zero; // 使用 NULL 表示注册给当前线程
            }

            // A successful registration is undone at once. A false result only means the
            // combination could not be registered at that moment.
            bool success = RegisterHotKey(hwnd, testId, modifiers, keyCode);
            if (success)
            {
                UnregisterHotKey(hwnd, testId);
                return true;
            }
            
            return false;
        }
    }
    #endregion

    #region HotKeyConfig Class
    /// <summary>
    /// 热键配置
    /// </summary>
    public class HotKeyConfig
    {
        /// <summary>
        /// 是否启用快捷键
        /// </summary>
        public bool Enabled { get; set; } = false;

        /// <summary>
        /// 快捷键修饰符（默认：MOD_CONTROL | MOD_ALT）
        /// </summary>
        public uint Modifiers { get; set; } = HotKeyHelper.MOD_CONTROL | HotKeyHelper.MOD_ALT;

        /// <summary>
        /// 快捷键虚拟键码
        /// </summary>
        public uint KeyCode { get; set; } = 0x51; // Q 键

        /// <summary>
        /// 获取快捷键显示文本
        /// </summary>
        public string GetModifiersText()
        {
            // Labels always come out in the order Ctrl, Alt, Shift, Win. For example, 0x0003
            // (Alt|Ctrl) gives "Ctrl + Alt", and 0 gives an empty string.
            var parts = new List<string>();
            
            if ((Modifiers & HotKeyHelper.MOD_CONTROL) != 0)
                parts.Add("Ctrl");
            if ((Modifiers & HotKeyHelper.MOD_ALT) != 0)
                parts.Add("Alt");
            if ((Modifiers & HotKeyHelper.MOD_SHIFT) != 0)
                parts.Add("Shift");
            if ((Modifiers & HotKeyHelper.MOD_WIN) != 0)
                parts.Add("Win");

            return string.Join(" + ", parts);
        }

        /// <summary>
        /// 获取按键显示文本
        /// </summary>
        public string GetKeyText()
        {
            // Digit and letter virtual-key codes equal their ASCII characters, so the cast gives
            // the label directly: 0x51 shows as "Q".
            if (KeyCode >= 0x30 && KeyCode <= 0x39) // 0-9
                return ((char)KeyCode).ToString();
            
            if (KeyCode >= 0x41 && KeyCode <= 0x5A) // A-Z
                return ((char)KeyCode).ToString();

            // 0x70 maps to F1 and 0x7B to F12. Any code not listed below shows in uppercase hex
            // without padding, so 0xA gives "0xA".
            if (KeyCode >= 0x70 && KeyCode <= 0x7B) // F1-F12
                return $"F{KeyCode - 0x70 + 1}";

            // 特殊键
            return KeyCode switch
            {
                0x20 => "Space",
                0x0D => "Enter",
                0x1B => "Esc",
                0x09 => "Tab",
                0x08 => "Backspace",
                0x2E => "Delete",
                0x21 => "PageUp",
                0x22 => "PageDown",
                0x23 => "End",
                0x24 => "Home",
                0x25 => "Left",
                0x26 => "Up",
                0x27 => "Right",
                0x28 => "Down",
                0x2D => "Insert",
                0xBE => ".",
                0xBC => ",",
                0xBA => ";",
                0xBF => "/",
                0xC0 => "`",
                0xDB => "[",
                0xDD => "]",
                0xDC => "\\",
                0xDE => "'",
                _ => $"0x{KeyCode:X}"
            };
        }

        /// <summary>
        /// 获取完整的快捷键文本
        /// </summary>
        public string GetFullHotKeyText()
        {
            // A disabled config, or a key code of 0, shows the not-set text whatever the modifiers
            // are. With no modifiers the key label stands alone; Ctrl|Alt with 0x51 gives "Ctrl +
            // Alt + Q".
            if (!Enabled || KeyCode == 0)
                return "未设置";

            string mods = GetModifiersText();
            string key = GetKeyText();

            return string.IsNullOrEmpty(mods) ? key : $"{mods} + {key}";
        }
    }
    #endregion
}
