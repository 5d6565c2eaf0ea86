using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using System.Windows;
using WinFormsApp = System.Windows.Forms.Application;

namespace QuickLauncher
{
    // 停靠边缘枚举
    public enum DockEdge
    {
        /// <summary>
        /// None means the window is not docked to any screen edge.
        /// </summary>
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
        /// <summary>
        /// These presets are stored as choices in the settings file.
        /// </summary>
        Small,
        Standard,
        Large
    }
}
