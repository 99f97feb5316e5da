/*
 * Holds one tag's name with either a text value or raw bytes.
 */
namespace MP3Plugin
{
    internal struct TagInfo
    {
        public string name;

        public string value;

        public byte[] binData;

        public bool isBinData;

        /// <summary>
        /// Leaves binData null and isBinData false, so the tag counts as text.
        /// </summary>
        private TagInfo(string name = "", string value = "")
        {
            this.isBinData = false;
            this.name = name;
            this.value = value;
            this.binData = null;
        }
    }
}
