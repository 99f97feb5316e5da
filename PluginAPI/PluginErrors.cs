namespace PluginAPI
{
    /// <summary>
    /// Коды ошибок возможных при работе плагинов
    /// </summary>
    public static class PluginErrors
    {
        /// <summary>
        /// Плагин отработал без ошибок
        /// </summary>
        public const uint E_OK = 0;

        /// <summary>
        /// Плагин не найден
        /// </summary>
        public const uint E_NOTFOUND = 1;

        /// <summary>
        /// Ошибка инициализации
        /// </summary>
        public const uint E_INITERROR = 2;

        /// <summary>
        /// Ошибка инициализации, код неправильных данных хранится в параметре
        /// </summary>
        public const uint E_INITDATA = 3;

        /// <summary>
        /// В качестве параметра было подано значение выходящее за диапозон
        /// </summary>
        public const uint E_DATA_OUTOFRANGE = 4;

        /// <summary>
        /// В качестве параметра было подано значение, некорректое по формату
        /// </summary>
        public const uint E_DATA_UNCORRECTFORMAT = 5;

        /// <summary>
        /// Выделение памяти окончилось не удачей
        /// </summary>
        public const uint E_OUTOFMEMORY = 6;

        /// <summary>
        /// Плагин является корректным, но не верного типа
        /// </summary>
        public const uint E_PLUGIN_UNCORRECTTYPE = 7;

        /// <summary>
        /// Плагин не поддерживает загруженный формат
        /// </summary>
        public const uint E_PLUGIN_NOTSUPPORTFORMAT = 8;

        /// <summary>
        /// Неопределённая ошибка, должна быть обработана как E_NOTFOUND
        /// </summary>
        public const uint E_UNKNOW = 9;
    }
}
