using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using PluginAPI;

namespace PluginAPI
{
    /// <summary>
    /// Copying the struct copies every field, so tags filled through a ref parameter must be read
    /// from the same variable. new AudioInfoStruct() leaves tagDuration at 0, not -1, and hasTags
    /// false.
    /// </summary>
    public struct AudioInfoStruct
    {
        public string filePath;                 // Путь к файлу
        public string fileName;                 // Имя аудиофайла
        public string fileFullName;             // полное имя аудиофайла (путь+имя+расширение)
        public long fileSize;                   // размер файла

        public bool hasTags;

        // Стандартные теги
        public int tagDuration;                 // Длительность аудиофайла
        /// <summary>
        /// A byte holds only track numbers 0 to 255.
        /// </summary>
        public byte tagTrackNumber;            // Номер аудиоколлекции
        public string tagAttachedPicture;       // Путь к значку аудиофайла
        public ImageSource tagAPIC;             // Информация об аудиофайле. Обложка аудиофайла
        public string tagAlbum;                 // Информация об аудиофайле. Название альбома
        public string tagYear;                  // Информация об аудиофайле. Год выпуска
        public string tagCompos;                // Информация об аудиофайле. Композитор
        public string tagGenre;                 // Информация об аудиофайле. Жанр
        public string tagPublic;                // Информация об аудиофайле. Издатель
        public string tagGroup;                 // Информация об аудиофайле. Группа
        public string tagTitle;                 // Информация об аудиофайле. Название песни
        public string tagSubtitle;              // Информация об аудиофайле. Субтайтл
        public string tagArtist;                // Информация об аудиофайле. Исполнитель
        public string tagBand;                  // Информация об аудиофайле. Группа
        public string tagConductor;             // Информация об аудиофайле. Дирижёр
        public string tagRemix;                 // Информация об аудиофайле. Ремикс

        /// <summary>
        /// This needs an existing file: the size is read here.
        /// </summary>
        public AudioInfoStruct(string path, string name)
        {
            tagAPIC = null;
            tagBand = null;
            tagConductor = null;
            tagRemix = null;
            tagSubtitle = null;
            tagGroup = null;
            tagCompos = null;
            tagAttachedPicture = null;
            // -1 marks a duration not yet known. The parameterless default gives 0 instead.
            tagDuration = -1;
            filePath = path;
            fileName = name;
            // If name is a rooted path, Path.Combine drops path. For example, "C:\music" and
            // "a.mp3" give "C:\music\a.mp3".
            fileFullName = Path.Combine(path, name);
            FileInfo fi = new FileInfo(fileFullName);
            // FileInfo.Length throws FileNotFoundException if the file is missing.
            fileSize = fi.Length;
            hasTags = false;
            tagTitle = null;
            tagArtist = null;
            tagAlbum = null;
            tagYear = null;
            tagTrackNumber = 0;
            tagGenre = null;
            tagPublic = null;
        }

        /// <summary>
        /// Only four tags are shown, separated by '\n' with none after the genre. A null tag
        /// appends nothing, leaving the label alone.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (hasTags)
            {
                sb.Append("Title: ").Append(tagTitle).Append('\n');
                sb.Append("Artist: ").Append(tagArtist).Append('\n');
                sb.Append("Album: ").Append(tagAlbum).Append('\n');
                sb.Append("Genre: ").Append(tagGenre);
            }
            else sb.Append("File have not tags");

            return sb.ToString();
        }
    }
}
