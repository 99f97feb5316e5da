/*
 * xUnit tests of MP3Plugin's format check and of Open and Play refusing input, using temporary
 * files that hold fixed text.
 */
using System.IO;
using PluginAPI;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        private MP3Plugin.MP3Plugin plugin = new MP3Plugin.MP3Plugin();

        private static string WriteTemp(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CheckFormatTakesTagOrFrameSync()
        {
            Assert.True(plugin.CheckFormat("data/tone.mp3")); // начинается с синхронизации фрейма
            Assert.True(plugin.CheckFormat(WriteTemp("ID3 and no more")));
            Assert.False(plugin.CheckFormat(WriteTemp("not an mp3")));
        }

        [Fact]
        public void OpenAndPlayRefusals()
        {
            Assert.Equal(PluginErrors.E_PLUGIN_NOTSUPPORTFORMAT, plugin.Open(WriteTemp("not an mp3")));
            // The ID3 prefix passes CheckFormat, but building the MpegFile fails, so nothing is
            // opened and Play then returns E_INITERROR through Resume.
            Assert.Equal(PluginErrors.E_DATA_UNCORRECTFORMAT, plugin.Open(WriteTemp("ID3 and no more")));
            Assert.False(plugin.IsOpen());
            Assert.Equal(PluginErrors.E_INITERROR, plugin.Play(false));
        }
    }
}
