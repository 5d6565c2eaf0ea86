/*
 * Covers HotKeyConfig.GetFullHotKeyText. A disabled config or a zero key code prints placeholder
 * text. Modifiers print in a fixed Ctrl, Alt, Shift, Win order, and a key with no modifier prints
 * alone, with unmapped codes shown in hex.
 */
using Xunit;

namespace QuickLauncher.Tests
{
    public class HotKeyConfigTests
    {
        [Fact]
        public void DisabledOrUnsetShowsPlaceholder()
        {
            Assert.Equal("未设置", new HotKeyConfig { Enabled = false }.GetFullHotKeyText());
            Assert.Equal("未设置", new HotKeyConfig { Enabled = true, KeyCode = 0 }.GetFullHotKeyText());
        }

        [Fact]
        public void ModifiersFollowCtrlAltShiftWinOrder()
        {
            var config = new HotKeyConfig
            {
                Enabled = true,
                Modifiers = HotKeyHelper.MOD_WIN | HotKeyHelper.MOD_SHIFT | HotKeyHelper.MOD_ALT | HotKeyHelper.MOD_CONTROL,
                KeyCode = 0x51
            };

            Assert.Equal("Ctrl + Alt + Shift + Win + Q", config.GetFullHotKeyText());
        }

        [Theory]
        [InlineData(0x41u, "A")]
        [InlineData(0x37u, "7")]
        [InlineData(0x7Bu, "F12")]
        [InlineData(0x20u, "Space")]
        [InlineData(0xFFu, "0xFF")]
        public void KeyWithoutModifierShowsKeyAlone(uint keyCode, string expected)
        {
            var config = new HotKeyConfig { Enabled = true, Modifiers = HotKeyHelper.MOD_NONE, KeyCode = keyCode };

            Assert.Equal(expected, config.GetFullHotKeyText());
        }
    }
}
