using AldeVel.Models.Settings;
using Xunit;

namespace Valvavel.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AValueSetWithATypeAndACategoryIsKeptThroughItsJson()
        {
            BaseSettings settings = new BaseSettings();
            settings.SetValue("PosX", "120", "WinPlayer", "int");
            settings.To<VideoMediaBookingElementSettings>().Mute = true;

            BaseSettings copy = new BaseSettings(settings.Data);

            Assert.Equal("120", copy.GetValue("PosX", "WinPlayer"));
            Assert.Equal("int", copy.GetSetting("PosX", "WinPlayer").Type);
            Assert.Equal("", copy.GetValue("PosX", ""));
            Assert.True(copy.To<VideoMediaBookingElementSettings>().Mute);
            Assert.Equal("bool", copy.GetSetting("Mute", "").Type);
        }
    }
}
