/*
 * xUnit tests of the player core's public behaviour without real plugins. They cover refusals for
 * missing or unsupported files, which DLLs LoadPlugins reports as unloadable, how PlayFile picks a
 * plugin by extension, range checks on settings, and the ToString forms of PluginVersion and
 * AudioInfoStruct. One test puts FakePlugin instances into the core's private audioList by
 * reflection and clears that list afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PlayerCore;
using PluginAPI;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its core from its own
        /// GetCore call.
        /// </summary>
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
            string noConstructor = Path.Combine(folder, "Tests.dll"); // FakePlugin без конструктора без параметров
            File.Copy(typeof(FakePlugin).Assembly.Location, noConstructor);
            string broken = Path.Combine(folder, "broken.dll");
            File.WriteAllText(broken, "not a dll");
            string[] unableLoad;

            // No file in the folder yields a plugin, yet LoadPlugins returns 0: the copied core
            // assembly holds no plugin, Tests.dll holds only FakePlugin, and the text file is not
            // an assembly.
            Assert.Equal(0, core.LoadPlugins(new string[] { folder }, out unableLoad));
            // Ordinal order puts upper case before lower case, so with the shared folder prefix
            // the order is PlayerCore.dll, Tests.dll, broken.dll, matching the expected array.
            Array.Sort(unableLoad, StringComparer.Ordinal);
            Assert.Equal(new string[] { dll, noConstructor, broken }, unableLoad);
            Assert.Empty(core.GetPluginList());
        }

        [Fact]
        public void PlayFileChoosesPluginAndKeepsRepeat()
        {
            // Adding the fakes straight to the private list bypasses LoadPlugins, which would not
            // load FakePlugin.
            List<IAudioPlugin> audioList = (List<IAudioPlugin>)core.GetType().GetField("audioList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(core);
            FakePlugin a = new FakePlugin(".a");
            FakePlugin b = new FakePlugin(".b");
            audioList.AddRange(new IAudioPlugin[] { a, b });
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string name in new string[] { "1.a", "2.B", "3.c" })
                File.WriteAllText(Path.Combine(folder, name), "");
            try
            {
                Assert.True(core.PlayFile(Path.Combine(folder, "1.a"), false));
                Assert.True(core.PlayFile(Path.Combine(folder, "1.a"), true)); // тот же файл заново, с повтором
                Assert.True(a.repeat);

                Assert.False(core.PlayFile(Path.Combine(folder, "3.c"), false)); // нет плагина: текущим остаётся a
                Assert.True(core.Pause());
                Assert.False(a.playing);

                Assert.True(core.PlayFile(Path.Combine(folder, "2.B"), false)); // расширение в другом регистре
                Assert.True(b.open);
                Assert.False(a.open); // поток старого плагина закрыт
            }
            finally
            {
                // Clearing the list keeps the fakes out of any later use of this core.
                core.Close();
                audioList.Clear();
            }
        }

        [Fact]
        public void SettingOutsideRangeLeavesOldValue()
        {
            foreach (string name in new string[] { "Volume", "LeftVolume", "RightVolume", "Bass", "MiddleFq", "HighFq", "Treble" })
            {
                PropertyInfo setting = typeof(IPlayerCore).GetProperty(name);
                // Each setting is first set to the upper bound; then 1001 and -1 must be ignored,
                // and 0, the lower bound, must be accepted.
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
            // An AudioInfoStruct without hasTags prints a fixed message instead of its fields.
            Assert.Equal("File have not tags", info.ToString());

            info.hasTags = true;
            info.tagTitle = "Title";
            info.tagArtist = "Artist";
            info.tagAlbum = "Album";
            info.tagGenre = "Rock";
            // Unset tag fields do not appear, and there is no trailing newline.
            Assert.Equal("Title: Title\nArtist: Artist\nAlbum: Album\nGenre: Rock", info.ToString());
        }
    }
}
