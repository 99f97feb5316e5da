/*
 * Loads audio plugins from .NET assemblies and plays files through whichever loaded plugin claims
 * them. LoadPlugins scans folders for DLLs, and LoadPlugin instantiates a plugin type and
 * initialises it with the shared PlayerCoreEvents relay. PlayFile and ReadFileTags choose a plugin
 * by file extension and then by a content check. The plugin chosen by PlayFile becomes current,
 * and transport calls and position go through it. Volume and tone values are cached in fields and
 * pushed to each newly selected plugin. Plugin callbacks come back through PlayerCoreEvents into
 * the Run…Event methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime;
using System.Reflection;
using PluginAPI;

namespace PlayerCore
{
    /// <summary>
    /// Signature of PlayEndEvent: the plugin that finished and the audio information it reported.
    /// </summary>
    public delegate void CoreEventPlayEnd(IAudioPlugin sender, AudioInfoStruct audio);
    /// <summary>
    /// Signature of PlayErrorEvent; the audio argument is the core's cached info for the file last
    /// started by PlayFile, not data supplied by the plugin.
    /// </summary>
    public delegate void CoreEventPlayError(IAudioPlugin sender, AudioInfoStruct audio, uint errorCode, string errorMsg);

    /// <summary>
    /// Public contract for the player; callers obtain an instance through PlayerCoreAPI.GetCore.
    /// </summary>
    public interface IPlayerCore
    {
        /// <summary>
        /// Returns how many DLLs loaded successfully and lists the paths of the rest in unableLoad.
        /// </summary>
        int LoadPlugins(string[] pathList, out string[] unableLoad);
        uint LoadPlugin(string path);
        IPluginBase[] GetPluginList();
        string[] AllSupportedFormats();

        event CoreEventPlayEnd PlayEndEvent;
        event CoreEventPlayError PlayErrorEvent;

        bool PlayFile(string path, bool repeat);
        bool ReadFileTags(string path, ref AudioInfoStruct info);
        bool Pause();
        bool Resume();
        bool IsPlay();
        bool Close();
        bool IsOpen();

        /// <summary>
        /// Read from and written to the current plugin; reads as 0 when there is no plugin or no
        /// open stream.
        /// </summary>
        int Position { get; set; }
        int GetDuration();
        AudioInfoStruct AudioInfo { get; }
        /// <summary>
        /// Volume and tone values accept 0 to 1000; anything outside that range is ignored.
        /// </summary>
        int Volume { get; set; }
        int LeftVolume { get; set; }
        int RightVolume { get; set; }
        int Bass { get; set; }
        int MiddleFq { get; set; }
        int HighFq { get; set; }
        int Treble { get; set; }
    }

    /// <summary>
    /// Holds the plugin registry, the current plugin and the cached settings that are applied to
    /// it.
    /// </summary>
    class PlayerCore : IPlayerCore
    {
        public event CoreEventPlayEnd PlayEndEvent;
        public event CoreEventPlayError PlayErrorEvent;

        /// <summary>
        /// One relay instance is passed to every plugin's InitPlugin, so all callbacks reach this
        /// core.
        /// </summary>
        private PlayerCoreEvents coreEvents;
        /// <summary>
        /// Successfully initialised audio plugins in load order; FindPlugin searches in this order,
        /// so the earliest loaded matching plugin wins.
        /// </summary>
        private List<IAudioPlugin> audioList;

        /// <summary>
        /// Empty type and argument arrays select and invoke a public parameterless constructor in
        /// LoadPlugin.
        /// </summary>
        private static Type[] defConstructorTypes = { };
        private static object[] defConstructorParameters = { };
        /// <summary>
        /// Full interface name passed to Type.GetInterface to detect plugin types.
        /// </summary>
        private static string pluginInterfaceName = typeof(IPluginBase).ToString();

        /// <summary>
        /// The core's own record of whether playback should run; setPosition uses it to re-pause
        /// after a seek, and IsPlay refreshes it from the plugin.
        /// </summary>
        private bool isPlaying = false;
        /// <summary>
        /// Path last started successfully; lets PlayFile restart the same file without reopening
        /// it.
        /// </summary>
        private string currentFile = null;
        private IAudioPlugin currentAudioPlugin = null;

        /// <summary>
        /// Cached settings, 0 until set, kept across plugin switches and pushed to a new plugin by
        /// UpdatePluginSetting.
        /// </summary>
        private int volume;
        private int leftVolume;
        private int rightVolume;
        private int bass;
        private int treble;
        private int middleFq;
        private int highFq;

        /// <summary>
        /// Tag info captured from the plugin when PlayFile succeeds; also handed to error event
        /// handlers.
        /// </summary>
        private AudioInfoStruct currentAudioInfo;

        #region accessor

        /// <summary>
        /// Each property forwards to a private get or set method below.
        /// </summary>
        public int Volume
        {
            get { return getVolume(); }
            set { setVolume(value); }
        }
        public int LeftVolume
        {
            get { return getLVolume(); }
            set { setLVolume(value); }
        }
        public int RightVolume
        {
            get { return getRVolume(); }
            set { setRVolume(value); }
        }
        public int Bass
        {
            get { return getBass(); }
            set { setBass(value); }
        }
        public int Treble
        {
            get { return getTreble(); }
            set { setTreble(value); }
        }
        public int Position
        {
            get { return getPosition(); }
            set { setPosition(value); }
        }
        public int MiddleFq
        {
            get { return getMiddleFq(); }
            set { setMiddleFq(value); }
        }
        public int HighFq
        {
            get { return getHighFq(); }
            set { setHighFq(value); }
        }
        public AudioInfoStruct AudioInfo
        {
            get { return getAudioInfo(); }
        }

        #region get\set methods

        private int getVolume()
        {
            return volume;
        }
        /// <summary>
        /// Out-of-range values are dropped silently; a valid value is cached even with no plugin,
        /// so it still applies once a plugin is selected. Example: 1200 leaves volume unchanged,
        /// while 500 is stored and sent.
        /// </summary>
        private void setVolume(int value)
        {
            if (value == volume) return;
            if (value < 0 || value > 1000) return;
            volume = value;
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetVolume(volume);
        }

        private int getLVolume()
        {
            return leftVolume;
        }
        /// <summary>
        /// Same rules as setVolume, applied to the left channel; the remaining tone setters follow
        /// the same pattern.
        /// </summary>
        private void setLVolume(int value)
        {
            if (value == leftVolume) return;
            if (value < 0 || value > 1000) return;
            leftVolume = value;
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetLeftVolume(leftVolume);
        }

        private int getRVolume()
        {
            return rightVolume;
        }
        private void setRVolume(int value)
        {
            if (value == rightVolume) return;
            if (value < 0 || value > 1000) return;
            rightVolume = value;
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetRightVolume(rightVolume);
        }

        private int getTreble()
        {
            return treble;
        }
        private void setTreble(int value)
        {
            if (value == treble) return;
            if (value < 0 || value > 1000) return;
            treble = value;
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetTreble(treble);
        }

        private int getBass()
        {
            return bass;
        }
        private void setBass(int value)
        {
            if (value == bass) return;
            if (value < 0 || value > 1000) return;
            bass = value;
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetBass(bass);
        }

        /// <summary>
        /// Returns 0 rather than querying a plugin that has no open stream.
        /// </summary>
        private int getPosition()
        {
            if (currentAudioPlugin == null) return 0;
            if (!currentAudioPlugin.IsOpen()) return 0;
            return currentAudioPlugin.GetPosition();
        }
        /// <summary>
        /// Accepts 0 through the plugin's duration inclusive; with a duration of 1000, 1000 seeks
        /// to the end and 1001 is ignored.
        /// </summary>
        private void setPosition(int value)
        {
            if (currentAudioPlugin == null) return;
            if (!currentAudioPlugin.IsOpen()) return;
            if (value < 0 || value > currentAudioPlugin.GetDuration()) return;
            currentAudioPlugin.SetPosition(value);
            // While the core is paused, Pause is reissued after the seek so playback stays
            // stopped.
            if (!isPlaying) currentAudioPlugin.Pause();
        }

        private int getMiddleFq()
        {
            return middleFq;
        }
        private void setMiddleFq(int value)
        {
            if (value == middleFq) return;
            if (value < 0 || value > 1000) return;
            middleFq = value;
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetMiddleFq(middleFq);
        }

        private int getHighFq()
        {
            return highFq;
        }
        private void setHighFq(int value)
        {
            if (value == highFq) return;
            if (value < 0 || value > 1000) return;
            highFq = value;
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetHighFq(highFq);
        }

        private AudioInfoStruct getAudioInfo()
        {
            return currentAudioInfo;
        }

        #endregion

        #endregion

        public PlayerCore()
        {
            coreEvents = new PlayerCoreEvents(this);
            audioList = new List<IAudioPlugin>();
        }

        /// <summary>
        /// Pushes every cached setting to the current plugin, since a newly chosen plugin has not
        /// received values that were set while another plugin was current.
        /// </summary>
        private void UpdatePluginSetting()
        {
            if (currentAudioPlugin == null) return;
            currentAudioPlugin.SetVolume(volume);
            currentAudioPlugin.SetLeftVolume(leftVolume);
            currentAudioPlugin.SetRightVolume(rightVolume);
            currentAudioPlugin.SetBass(bass);
            currentAudioPlugin.SetTreble(treble);
            currentAudioPlugin.SetHighFq(highFq);
            currentAudioPlugin.SetMiddleFq(middleFq);
        }

        /// <summary>
        /// Concatenates each plugin's format list in load order; duplicates across plugins are
        /// kept.
        /// </summary>
        public string[] AllSupportedFormats()
        {
            List<string> formats = new List<string>();
            for (int i = 0; i < audioList.Count; i++)
                formats.AddRange(audioList[i].FormatList);
            return formats.ToArray();
        }

        /// <summary>
        /// Two-stage match: the extension must appear in the plugin's format list, compared
        /// case-insensitively, and then the plugin checks the file content. The first plugin
        /// passing both is returned, otherwise null. format comes from FileInfo.Extension, so it
        /// includes the leading dot, and list entries must include it too in order to match.
        /// </summary>
        public IAudioPlugin FindPlugin(string path, string format)
        {
            for (int i = 0; i < audioList.Count; i++)
                if (audioList[i].FormatList.Contains(format, StringComparer.OrdinalIgnoreCase)) // формат поддерживается
                    if (audioList[i].CheckFormat(path)) // содержимое соответствует формату
                        return audioList[i];
            return null;
        }

        /// <summary>
        /// Called by PlayerCoreEvents; does nothing when no handler is subscribed.
        /// </summary>
        public void RunPlayEndEvent(IAudioPlugin Sender, AudioInfoStruct audio)
        {
            if (PlayEndEvent != null) PlayEndEvent(Sender, audio);
        }

        public void RunPlayErrorEvent(IAudioPlugin Sender, uint errorCode, string errorMsg)
        {
            // Handlers receive currentAudioInfo from the last successful PlayFile, not data taken
            // from the sender.
            if (PlayErrorEvent != null) PlayErrorEvent(Sender, currentAudioInfo, errorCode, errorMsg);
        }

        /// <summary>
        /// Reads tags without changing the current plugin or playback; returns false, leaving info
        /// untouched, when the file is missing or no plugin matches.
        /// </summary>
        public bool ReadFileTags(string path, ref AudioInfoStruct info)
        {
            FileInfo file = new FileInfo(path);

            if (file.Exists)
            {
                IAudioPlugin plugin = FindPlugin(path, file.Extension);
                if (plugin == null) return false;
                info = plugin.ReadFileTags(path);

                // Location fields are overwritten from FileInfo whatever the plugin returned;
                // filePath gets the directory, not the full path.
                info.filePath = file.Directory.FullName;
                info.fileName = file.Name;
                info.fileFullName = file.FullName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// isPlaying is cleared before the null check, so it is false even when there is no plugin
        /// or the plugin reports an error.
        /// </summary>
        public bool Pause()
        {
            isPlaying = false;
            if (currentAudioPlugin == null) return false;

            uint errorCode = currentAudioPlugin.Pause();
            if (errorCode != PluginErrors.E_OK) return false;

            return true;
        }

        public bool Resume()
        {
            if (currentAudioPlugin == null) return false;

            uint errorCode = currentAudioPlugin.Resume();
            if (errorCode != PluginErrors.E_OK) return false;
            // isPlaying becomes true only when the plugin reports success.
            isPlaying = true;

            return true;
        }

        public bool IsPlay()
        {
            if (currentAudioPlugin == null) return false;
            // Refreshes the cached flag from the plugin, so the core notices when playback ends on
            // its own.
            isPlaying = currentAudioPlugin.IsPlay();
            return isPlaying;
        }

        /// <summary>
        /// Pauses before closing; the result reflects only the Close error code. currentAudioPlugin
        /// and currentFile stay set after closing.
        /// </summary>
        public bool Close()
        {
            if (currentAudioPlugin == null) return false;

            currentAudioPlugin.Pause();
            uint errorCode = currentAudioPlugin.Close();
            if (errorCode != PluginErrors.E_OK) return false;

            return true;
        }

        public bool IsOpen()
        {
            if (currentAudioPlugin == null) return false;
            return currentAudioPlugin.IsOpen();
        }

        /// <summary>
        /// The fast path restarts the current file from position 0 while its stream is open.
        /// Otherwise the file must exist and FindPlugin chooses a plugin. Switching to a different
        /// plugin pushes the cached settings to it and closes the old plugin's stream, and any
        /// stream still open on the chosen plugin is closed before Open and Play.
        /// </summary>
        public bool PlayFile(string path, bool repeat)
        {
            if (path == null || path == "") return false; // Неверное имя файла
            if (path == currentFile // Текущий воспроизводимый файл
                && currentAudioPlugin != null) // Может воспроизводить
                if (currentAudioPlugin.IsOpen()) // Файл открыт, теоретически поток уже открыт, нужно просто сбросить позицию на 0
                {
                    currentAudioPlugin.SetPosition(0);
                    currentAudioPlugin.Play(repeat);
                    isPlaying = true;
                    return true;
                }

            FileInfo file = new FileInfo(path);
            if (!file.Exists) { return false; }

            IAudioPlugin oldPlugin = currentAudioPlugin;

            currentAudioPlugin = FindPlugin(path, file.Extension);
            if (currentAudioPlugin == null) { currentAudioPlugin = oldPlugin; return false; } // Старый плагин остаётся текущим
            if (currentAudioPlugin != oldPlugin) // Если плагин изменился, обновить его настройки и закрыть поток старого
            {
                UpdatePluginSetting();
                if (oldPlugin != null && oldPlugin.IsOpen()) oldPlugin.Close();
            }
            if (currentAudioPlugin.IsOpen()) currentAudioPlugin.Close(); // Если этот поток был открыт, закрыть его

            uint errorCode = currentAudioPlugin.Open(path);
            // When Open or Play fails, currentFile and currentAudioInfo keep their previous
            // values.
            if (errorCode != PluginErrors.E_OK) return false;

            errorCode = currentAudioPlugin.Play(repeat);
            if (errorCode != PluginErrors.E_OK) return false;

            // Recorded only after Play succeeds, so the fast path applies only to files that
            // actually started.
            currentFile = path;
            // Snapshot of tags taken after Open; returned by AudioInfo and passed to error events.
            currentAudioInfo = currentAudioPlugin.AudioInfo;
            isPlaying = true;

            return true;
        }

        /// <summary>
        /// 0 when no plugin has been selected.
        /// </summary>
        public int GetDuration()
        {
            if (currentAudioPlugin == null) return 0;
            return currentAudioPlugin.GetDuration();
        }

        /// <summary>
        /// Returns E_NOTFOUND when the DLL cannot be loaded, its types cannot be resolved, or no
        /// type yields an IPluginBase instance. Returns E_PLUGIN_UNCORRECTTYPE for non-audio
        /// plugins, and otherwise the InitPlugin code. Only the first usable type in an assembly is
        /// taken.
        /// </summary>
        public uint LoadPlugin(string path)
        {
            Assembly assembly;
            Type[] types;
            try
            {
                assembly = Assembly.LoadFile(path);
                types = assembly.GetTypes();
            }
            catch (BadImageFormatException) { return PluginErrors.E_NOTFOUND; } // не сборка .NET или повреждена
            catch (ReflectionTypeLoadException) { return PluginErrors.E_NOTFOUND; } // не найдены зависимости плагина

            IPluginBase plugin = null;
            // Types that implement the interface but lack a public parameterless constructor are
            // skipped; the loop stops at the first instance that casts to IPluginBase.
            foreach (Type type in types)
            {
                if (type.GetInterface(pluginInterfaceName) != null)
                {
                    ConstructorInfo constructor = type.GetConstructor(defConstructorTypes);
                    if (constructor == null) continue; // нет открытого конструктора без параметров
                    object instance = constructor.Invoke(defConstructorParameters);
                    plugin = instance as IPluginBase;
                    if (plugin != null) break;
                }
            }
            if (plugin == null) return PluginErrors.E_NOTFOUND;

            uint errorCode = PluginErrors.E_OK;
            switch (plugin.PluginType)
            {
                case PluginType.AudioPlugin:
                    IAudioPlugin audioPlugin = (IAudioPlugin)plugin;
                    // Added to the registry only when InitPlugin succeeds, so a plugin that fails
                    // to initialise never takes part in FindPlugin.
                    errorCode = audioPlugin.InitPlugin(coreEvents);
                    if (errorCode == PluginErrors.E_OK) audioList.Add(audioPlugin);
                    break;
                // A plugin of any other type is instantiated but not kept.
                default: return PluginErrors.E_PLUGIN_UNCORRECTTYPE;
            }

            return errorCode;
        }

        /// <summary>
        /// Scans only the top level of each folder for *.dll files and tries every one. Example:
        /// folders holding 3 DLLs, 1 of which fails, return 2 and put one path in unableLoad. A
        /// missing folder makes Directory.GetFiles throw.
        /// </summary>
        public int LoadPlugins(string[] pathList, out string[] unableLoad)
        {
            int countOK = 0;
            List<string> error = new List<string>();

            for (int j = 0; j < pathList.Length; j++)
            {
                string[] pluginPathList = Directory.GetFiles(pathList[j], "*.dll");
                for (int i = 0; i < pluginPathList.Length; i++)
                {
                    if (LoadPlugin(pluginPathList[i]) == PluginErrors.E_OK) countOK++;
                    else error.Add(pluginPathList[i]);
                }
            }

            unableLoad = error.ToArray();
            return countOK;
        }

        /// <summary>
        /// Returns a new array, so callers cannot alter the internal registry; it contains audio
        /// plugins only.
        /// </summary>
        public IPluginBase[] GetPluginList()
        {
            List<IPluginBase> pluginList = new List<IPluginBase>();
            pluginList.AddRange(audioList);
            return pluginList.ToArray();
        }
    }
}
