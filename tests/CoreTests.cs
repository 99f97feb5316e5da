using System.IO;
using System.Reflection;
using PlayerCore;
using PluginAPI;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        private IPlayerCore core = PlayerCoreAPI.GetCore();

        [Fact]
        public void MissingFileOrFileNoPluginTakesIsRefused()
        {
            AudioInfoStruct info = new AudioInfoStruct();
            string missing = Path.Combine(Path.GetTempPath(), "no-such-file.mp3");
            string mp3 = Path.GetFullPath("data/tone.mp3"); // нет загруженного плагина для .mp3

            Assert.False(core.PlayFile(missing, false));
            Assert.False(core.ReadFileTags(missing, ref info));
            Assert.False(core.PlayFile(mp3, false));
            Assert.False(core.ReadFileTags(mp3, ref info));
            Assert.False(core.IsOpen());
        }

        [Fact]
        public void LoadPluginsListsDllWithoutPlugin()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string dll = Path.Combine(folder, "PlayerCore.dll");
            File.Copy(typeof(PlayerCoreAPI).Assembly.Location, dll);
            string[] unableLoad;

            Assert.Equal(0, core.LoadPlugins(new string[] { folder }, out unableLoad));
            Assert.Equal(new string[] { dll }, unableLoad);
            Assert.Empty(core.GetPluginList());
        }

        [Fact]
        public void SettingOutsideRangeLeavesOldValue()
        {
            foreach (string name in new string[] { "Volume", "LeftVolume", "RightVolume", "Bass", "MiddleFq", "HighFq", "Treble" })
            {
                PropertyInfo setting = typeof(IPlayerCore).GetProperty(name);
                setting.SetValue(core, 1000);
                setting.SetValue(core, 1001);
                setting.SetValue(core, -1);
                Assert.Equal(1000, setting.GetValue(core));
                setting.SetValue(core, 0);
                Assert.Equal(0, setting.GetValue(core));
            }
        }

        [Fact]
        public void PluginVersionToString()
        {
            Assert.Equal("1.2.3.4", new PluginVersion("", 1, 2, 3, 4).ToString());
            Assert.Equal("0.0.1.1 [beta]", new PluginVersion(IsBetaVersion: true).ToString());
        }

        [Fact]
        public void AudioInfoToString()
        {
            AudioInfoStruct info = new AudioInfoStruct();
            Assert.Equal("File have not tags", info.ToString());

            info.hasTags = true;
            info.tagTitle = "Title";
            info.tagArtist = "Artist";
            info.tagAlbum = "Album";
            info.tagGenre = "Rock";
            Assert.Equal("Title: Title\nArtist: Artist\nAlbum: Album\nGenre: Rock", info.ToString());
        }
    }
}
