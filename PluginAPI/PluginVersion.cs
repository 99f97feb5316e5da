using System.Text;

namespace PluginAPI
{
    /// <summary>
    /// For default(PluginVersion) or array elements, Release and Build are 0 and ReleaseDate is
    /// null. The constructor's defaults of 1, 1 and an empty string do not apply.
    /// </summary>
    public struct PluginVersion
    {
        public int MajorVersion;
        public int MinorVersion;
        public int Release;
        public int Build;
        public bool IsBetaVersion;
        public string ReleaseDate;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MajorVersion).Append('.');
            sb.Append(MinorVersion).Append('.');
            sb.Append(Release).Append('.');
            sb.Append(Build);
            if (IsBetaVersion)
                sb.Append(" [beta]");

            return sb.ToString();
        }

        /// <summary>
        /// Структура хранящая в себе версию плагина
        /// </summary>
        /// <param name="MajorVersion">Старшая версия, изменяется при редизайне плагина</param>
        /// <param name="MinorVersion">Младшая версия, изменяется при добавлении фич</param>
        /// <param name="Release">Номер сборки, необходим для сохранения уникальности пакетов, 
        /// эту цифру необходимо поднимать при каждом новом выпуске плагина</param>
        /// <param name="Build">Номер внутренней сборки, любая цифра << Release</param>
        /// <param name="ReleaseDate">Дата выпуска плагина, по умолчанию пустая строка</param>
        /// <param name="IsBetaVersion">Является ли эта версия Beta, по умолчанию нет</param>
        public PluginVersion(string ReleaseDate = "", int MajorVersion = 0, int MinorVersion = 0, int Release = 1, int Build = 1, bool IsBetaVersion = false)
        {
            // ReleaseDate is first in the signature, so a positional call must pass the date
            // before any version number.
            this.MajorVersion = MajorVersion;
            this.MinorVersion = MinorVersion;
            this.Release = Release;
            this.Build = Build;
            this.IsBetaVersion = IsBetaVersion;
            this.ReleaseDate = ReleaseDate;
        }
    }
}
