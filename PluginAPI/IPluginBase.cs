using System;

namespace PluginAPI
{
    /// <summary>
    /// Интерфейс плагинов для Hodyaba Player
    /// </summary>
    public interface IPluginBase
    {
        /// <summary>
        /// Имя создателя плагина
        /// </summary>
        string AutorName { get; }

        /// <summary>
        /// Версия плагина
        /// </summary>
        PluginVersion Version { get; }

        /// <summary>
        /// Имя плагина
        /// </summary>
        string PluginName { get; }

        /// <summary>
        /// Тип плагина
        /// </summary>
        PluginType PluginType { get; }

        /// <summary>
        /// This is declared on the base interface, so every plugin type must read tags for a path,
        /// not only IAudioPlugin.
        /// </summary>
        AudioInfoStruct ReadFileTags(string path);
    }
}
