namespace PluginAPI
{
    /// <summary>
    /// Типы плагинов
    /// </summary>
    public enum PluginType
    {
        /// <summary>
        /// This is the only member, value 0, so a default PluginType is AudioPlugin.
        /// </summary>
        AudioPlugin
    }
}
