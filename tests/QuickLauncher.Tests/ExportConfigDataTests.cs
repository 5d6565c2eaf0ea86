/*
 * Verifies that an older export, with EnableAcrylic at the top level before Settings and no
 * TransparencyType, deserializes as acrylic while keeping its opacity.
 */
using System.Text.Json;
using Xunit;

namespace QuickLauncher.Tests
{
    public class ExportConfigDataTests
    {
        [Fact]
        public void OlderFileWithEnableAcrylicImportsAsAcrylic()
        {
            // 旧版本导出的文件：EnableAcrylic 写在 Settings 之前，Settings 中没有 TransparencyType
            const string json = "{\"ExportVersion\":\"1.5\",\"EnableAcrylic\":true,\"Tabs\":[],\"Shortcuts\":[],"
                              + "\"Settings\":{\"Topmost\":true,\"AcrylicOpacity\":120}}";

            var data = JsonSerializer.Deserialize<ExportConfigData>(json)!;

            Assert.Equal(TransparencyType.Acrylic, data.Settings.TransparencyType);
            Assert.Equal(120, data.Settings.AcrylicOpacity);
        }
    }
}
