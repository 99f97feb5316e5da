/*
 * Minimal IAudioPlugin for core tests that accepts every file and claims the single extension
 * given to its constructor. Its public open, playing and repeat fields record what the core last
 * asked it to do, so a test can check them directly, and Close clears open and playing together.
 * Every other setter returns E_OK and ignores its value, the getters return 0, and the duration is
 * fixed at 1000.
 */
using PluginAPI;

namespace Tests
{
    /// <summary>
    /// Тестовый аудио плагин: принимает файлы одного расширения и помнит, открыт ли он и с повтором ли играет.
    /// Открытого конструктора без параметров нет, поэтому PlayerCore.LoadPlugin его не загружает.
    /// </summary>
    public class FakePlugin : IAudioPlugin
    {
        /// <summary>
        /// Public so that tests can read them after driving the core.
        /// </summary>
        public bool open;
        public bool playing;
        public bool repeat;
        private string[] formatList;

        public FakePlugin(string format)
        {
            formatList = new string[] { format };
        }

        public string AutorName { get { return "Tests"; } }
        public PluginVersion Version { get { return new PluginVersion(); } }
        public string PluginName { get { return "Fake"; } }
        public PluginType PluginType { get { return PluginType.AudioPlugin; } }
        /// <summary>
        /// Returns the same one-element array each time, so the core sees exactly the extension
        /// passed in.
        /// </summary>
        public string[] FormatList { get { return formatList; } }
        public AudioInfoStruct AudioInfo { get { return new AudioInfoStruct(); } }

        public AudioInfoStruct ReadFileTags(string path) { return new AudioInfoStruct(); }
        /// <summary>
        /// Accepting every path lets tests use empty files that have the right extension.
        /// </summary>
        public bool CheckFormat(string path) { return true; }
        public uint Open(string path) { open = true; return PluginErrors.E_OK; }
        public bool IsOpen() { return open; }
        /// <summary>
        /// Play stores repeat as given, which is how a test sees that the core passed the flag
        /// through.
        /// </summary>
        public uint Play(bool repeat) { this.repeat = repeat; playing = true; return PluginErrors.E_OK; }
        public bool IsPlay() { return playing; }
        public uint Pause() { playing = false; return PluginErrors.E_OK; }
        public uint Resume() { playing = true; return PluginErrors.E_OK; }
        public uint Close() { open = playing = false; return PluginErrors.E_OK; }
        public uint SetVolume(int volume) { return PluginErrors.E_OK; }
        public int GetVolume() { return 0; }
        public uint SetLeftVolume(int volume) { return PluginErrors.E_OK; }
        public int GetLeftVolume() { return 0; }
        public uint SetRightVolume(int volume) { return PluginErrors.E_OK; }
        public int GetRightVolume() { return 0; }
        public int GetDuration() { return 1000; }
        public int GetPosition() { return 0; }
        public uint SetPosition(int position) { return PluginErrors.E_OK; }
        public uint SetTreble(int value) { return PluginErrors.E_OK; }
        public int GetTreble() { return 0; }
        public uint SetBass(int value) { return PluginErrors.E_OK; }
        public int GetBass() { return 0; }
        public uint SetMiddleFq(int value) { return PluginErrors.E_OK; }
        public int GetMiddleFq() { return 0; }
        public uint SetHighFq(int value) { return PluginErrors.E_OK; }
        public int GetHighFq() { return 0; }
        public uint InitPlugin(IPlayerCoreEvents coreEvents) { return PluginErrors.E_OK; }
        public uint FreePlugin() { return PluginErrors.E_OK; }
    }
}
