/*
 * Defines the JSON shape used to export and import the launcher's tabs, shortcuts and settings.
 * The static helpers write and read that shape with System.Text.Json, copy the live per-area JSON
 * files into timestamped backups, and repair shortcut tab references before an import is used.
 * Errors are shown in message boxes and reported as false or null rather than thrown. The legacy
 * EnableAcrylic flag is mapped onto Settings.TransparencyType, so files that use either form load
 * into the same setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Text.Json;

namespace QuickLauncher
{
    /// <summary>
    /// 导出配置数据模型（用于导出和导入）
    /// </summary>
    public class ExportConfigData
    {
        /// <summary>
        /// 配置版本号（用于兼容性检查）
        /// </summary>
        public string ExportVersion { get; set; } = "1.6";
        
        /// <summary>
        /// 导出时间
        /// </summary>
        public DateTime ExportTime { get; set; } = DateTime.Now;
        
        /// <summary>
        /// 是否启用Acrylic亚克力透明效果（为了向后兼容导入函数）
        /// </summary>
        public bool EnableAcrylic 
        { 
            // This value is derived, not stored. It is computed from the current Settings, so
            // every export carries both this flag and TransparencyType.
            get => Settings.TransparencyType == TransparencyType.Acrylic;
            set 
            {
                // Only true changes anything; false leaves the transparency type as is, so an
                // older file with false never overrides Settings; a Settings read after it keeps
                // the acrylic type (see Settings).
                if (value) Settings.TransparencyType = TransparencyType.Acrylic;
            }
        }
        
        /// <summary>
        /// 分组列表
        /// </summary>
        public List<TabInfo> Tabs { get; set; } = new List<TabInfo>();
        
        /// <summary>
        /// 快捷方式列表
        /// </summary>
        public List<ShortcutInfo> Shortcuts { get; set; } = new List<ShortcutInfo>();
        
        /// <summary>
        /// Starts non-null so that the EnableAcrylic getter works before Settings has been read
        /// from JSON.
        /// </summary>
        private AppSettings settings = new AppSettings();

        /// <summary>
        /// 应用设置
        /// </summary>
        public AppSettings Settings
        {
            get => settings;
            set
            {
                // 旧版文件中 EnableAcrylic 写在 Settings 之前，读入的 Settings 沿用已设的亚克力效果
                if (value != null && EnableAcrylic) value.TransparencyType = TransparencyType.Acrylic;
                settings = value!;
            }
        }
    }

    /// <summary>
    /// 配置管理器（静态类）
    /// 负责导出、导入、备份功能
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// 导出配置到指定文件
        /// </summary>
        public static bool ExportConfig(string filePath, List<TabInfo> tabs, 
                                        List<ShortcutInfo> shortcuts, AppSettings settings)
        {
            try
            {
                // The caller's lists and settings object are assigned by reference, so
                // serialisation reads their current contents.
                var exportData = new ExportConfigData
                {
                    Tabs = tabs,
                    Shortcuts = shortcuts,
                    Settings = settings,
                    ExportTime = DateTime.Now
                };
                
                // Output is indented. Because no naming policy is set, property names keep their
                // C# casing.
                var options = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(exportData, options);
                // WriteAllText replaces any existing file at this path.
                File.WriteAllText(filePath, json);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"导出配置失败：{ex.Message}", "错误", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// 从文件导入配置
        /// </summary>
        public static ExportConfigData? ImportConfig(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    MessageBox.Show("配置文件不存在！", "错误", 
                                  MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }
                
                string json = File.ReadAllText(filePath);
                // Deserialising with default options matches property names case-sensitively,
                // which is the casing ExportConfig writes. A document that is the literal null
                // yields null, which the next check handles.
                var config = JsonSerializer.Deserialize<ExportConfigData>(json);
                
                if (config == null)
                {
                    MessageBox.Show("配置文件格式错误！", "错误", 
                                  MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }
                
                // 基本兼容性检查
                if (config.Tabs == null)
                    config.Tabs = new List<TabInfo>();
                if (config.Shortcuts == null)
                    config.Shortcuts = new List<ShortcutInfo>();
                // A missing key keeps the initialiser's non-null default. These checks catch keys
                // that are present with an explicit null value; a null Settings passes through the
                // setter and is stored.
                if (config.Settings == null)
                    config.Settings = new AppSettings();
                
                return config;
            }
            catch (JsonException)
            {
                // Malformed JSON, or a value of the wrong type, lands here and gets the same
                // message as a null document. I/O and other errors go to the general handler
                // below.
                MessageBox.Show("配置文件格式错误！", "错误", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"导入配置失败：{ex.Message}", "错误", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// 备份当前配置
        /// </summary>
        public static bool BackupCurrentConfig(string baseDirectory)
        {
            try
            {
                // Backups go into a backup folder under the given directory, which is created on
                // first use.
                string backupDir = Path.Combine(baseDirectory, "backup");
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }
                
                // All three copies share one timestamp, so a backup set reads like
                // settings.json.yyyyMMdd_HHmmss.bak. Two backups within the same second overwrite
                // the earlier copies, because File.Copy is told to overwrite.
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string[] files = { "shortcuts.json", "tabs.json", "settings.json" };
                
                foreach (var file in files)
                {
                    string sourcePath = Path.Combine(baseDirectory, file);
                    // Missing source files are skipped, and the method returns true even when none
                    // of them exist.
                    if (File.Exists(sourcePath))
                    {
                        string backupPath = Path.Combine(backupDir, $"{file}.{timestamp}.bak");
                        File.Copy(sourcePath, backupPath, true);
                    }
                }
                
                return true;
            }
            catch
            {
                // Any failure returns false without a message, and copies made before the failure
                // stay in place.
                return false;
            }
        }
        
        /// <summary>
        /// 验证配置数据
        /// </summary>
        public static bool ValidateConfig(ExportConfigData data)
        {
            // 检查分组数量
            if (data.Tabs.Count == 0)
            {
                MessageBox.Show("配置文件中不包含任何分组！", "错误", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            
            // 检查快捷方式引用的分组是否存在
            var tabIds = new HashSet<string>(data.Tabs.Select(t => t.Id));
            foreach (var shortcut in data.Shortcuts)
            {
                if (!tabIds.Contains(shortcut.TabId))
                {
                    // 自动修复：将引用移动到第一个分组
                    shortcut.TabId = data.Tabs.First().Id;
                }
            }
            
            return true;
        }
    }
}
