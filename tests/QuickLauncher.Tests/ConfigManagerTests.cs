/*
 * Checks that BackupCurrentConfig copies each config file present in a directory into its backup
 * subfolder. Each copy's name starts with the original name plus a dot, and its contents are
 * unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace QuickLauncher.Tests
{
    public class ConfigManagerTests
    {
        [Fact]
        public void BackupCopiesExistingConfigFilesIntoBackupFolder()
        {
            // A GUID in N format gives each run its own empty folder.
            string dir = Path.Combine(Path.GetTempPath(), "QuickLauncherTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "tabs.json"), "[{\"Id\":\"a\"}]");
                File.WriteAllText(Path.Combine(dir, "settings.json"), "{}");

                Assert.True(ConfigManager.BackupCurrentConfig(dir));

                var backups = Directory.GetFiles(Path.Combine(dir, "backup")).Select(Path.GetFileName).OrderBy(n => n).ToList();
                // Only two of the config files exist, so exactly two backups show that a missing
                // file is skipped rather than failing the backup.
                Assert.Equal(2, backups.Count);
                Assert.StartsWith("settings.json.", backups[0]);
                Assert.StartsWith("tabs.json.", backups[1]);
                Assert.Equal("[{\"Id\":\"a\"}]", File.ReadAllText(Path.Combine(dir, "backup", backups[1]!)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
