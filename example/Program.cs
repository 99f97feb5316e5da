/*
 * Console host that loads every plugin from the plugins folder beside the executable and prints
 * which plugins loaded, which formats they cover and which files failed. It then reads tags for
 * each command-line path and queues the paths whose tags can be read. The queued files play one by
 * one: PlayNext starts the next playable file, and the core's end and error events call it again.
 * The main thread runs a WPF Dispatcher so plugin events reach it, and PlayNext shuts that loop
 * down when the queue runs out, which ends Main.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using PlayerCore;
using PluginAPI;

namespace Example
{
    /// <summary>
    /// Пример хоста: загружает плагины, читает теги файлов из командной строки и играет их по очереди
    /// </summary>
    class Program
    {
        private static IPlayerCore core;
        private static List<string> playList = new List<string>();
        /// <summary>
        /// Index of the next queued path to try; it only moves forward, so no file is played twice.
        /// </summary>
        private static int next = 0;

        [STAThread]
        static void Main(string[] args)
        {
            core = PlayerCoreAPI.GetCore();
            string[] unableLoad;
            core.LoadPlugins(new string[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins") }, out unableLoad);
            foreach (IPluginBase plugin in core.GetPluginList())
                Console.WriteLine("Plugin: " + plugin.PluginName + ", " + plugin.AutorName + ", " + plugin.Version);
            Console.WriteLine("Formats: " + string.Join(" ", core.AllSupportedFormats()));
            foreach (string path in unableLoad)
                Console.WriteLine("Not loaded: " + path);

            core.Volume = 1000;
            core.LeftVolume = 1000;
            core.RightVolume = 1000;

            foreach (string path in args)
            {
                AudioInfoStruct info = new AudioInfoStruct();
                if (core.ReadFileTags(path, ref info))
                {
                    Console.WriteLine(path + ":\n" + info + "\nDuration: " + info.tagDuration + " ms");
                    playList.Add(path);
                }
                else Console.WriteLine(path + ": cannot be read");
            }

            core.PlayEndEvent += (sender, audio) => PlayNext();
            core.PlayErrorEvent += (sender, audio, errorCode, errorMsg) =>
            {
                Console.WriteLine("Error " + errorCode + ": " + errorMsg);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(PlayNext)); // после того, как ядро поставит плагин на паузу
            };
            PlayNext();
            Dispatcher.Run(); // события плагина приходят в этот поток
        }

        private static void PlayNext()
        {
            while (next < playList.Count)
            {
                string path = playList[next++];
                Console.WriteLine("Playing " + path);
                // A file the core refuses is skipped, and the loop tries the next one.
                if (core.PlayFile(path, false)) return;
            }
            // With no files queued this runs before Dispatcher.Run, and the queued shutdown makes
            // Run return at once.
            Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }
    }
}
