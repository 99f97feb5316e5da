/*
 * Turns raw cover-art bytes into frozen WPF image sources and caches them for the whole process,
 * so identical byte arrays decode only once. GetImageSource hashes the bytes with MD5 and scans
 * the static record list for that hash. On a miss it builds a StorageRecord that decodes the
 * image, and appends it to the list. Nothing in this class removes records.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace PluginAPI
{
    public class AlbumCoverStorage
    {
        /// <summary>
        /// Pairs a decoded image with the MD5 hex string of the bytes it came from; that string is
        /// the cache key.
        /// </summary>
        private struct StorageRecord
        {
            public ImageSource storageImage;
            public string md5Hash;

            /// <summary>
            /// Same as the two-argument constructor, but computes the hash itself.
            /// </summary>
            public StorageRecord(byte[] data)
            {
                this.md5Hash = GetMD5(data);
                try
                {
                    BitmapImage bImg = new BitmapImage();
                    bImg.BeginInit();
                    bImg.StreamSource = new MemoryStream(data);
                    bImg.EndInit();
                    bImg.Freeze(); // изображение доступно из любого потока
                    this.storageImage = bImg;
                }
                catch (NotSupportedException)
                {
                    this.storageImage = null;
                }
            }

            public StorageRecord(byte[] data, string md5Hash)
            {
                this.md5Hash = md5Hash;
                try
                {
                    BitmapImage bImg = new BitmapImage();
                    bImg.BeginInit();
                    bImg.StreamSource = new MemoryStream(data);
                    bImg.EndInit();
                    bImg.Freeze(); // изображение доступно из любого потока
                    this.storageImage = bImg;
                }
                catch (NotSupportedException)
                {
                    // Undecodable data gives a null image instead of an exception. The record is
                    // still cached, so the same bytes return null again without another decode
                    // attempt.
                    this.storageImage = null;
                }
            }
        }

        static List<StorageRecord> storageRecordList = new List<StorageRecord>();

        /// <summary>
        /// Получает MD5 хэш по любым данным
        /// </summary>
        /// <param name="input">Массив с данными</param>
        /// <returns>Возвращает MD5 хэш строкой с шестнадцатеричными числами</returns>
        private static string GetMD5(byte[] input)
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(input);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Each of the 16 hash bytes becomes two lowercase hex digits (0x0A gives "0a"), so the
            // key is 32 characters.
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));

            return sb.ToString();
        }

        /// <summary>
        /// Получение источника изображения из массива байт
        /// </summary>
        /// <param name="data">Массив с данными</param>
        /// <returns>Источник изображения, если ошибка декодирования - null</returns>
        public static ImageSource GetImageSource(byte[] data)
        {
            // Hashing, lookup and append all run under one lock, so two callers with the same
            // bytes cannot both add a record.
            lock (storageRecordList)
            {
                string md5 = GetMD5(data);

                for (int i = 0; i < storageRecordList.Count; i++)
                    if (storageRecordList[i].md5Hash == md5)
                        return storageRecordList[i].storageImage; //No decode

                StorageRecord strgRec = new StorageRecord(data, md5);
                storageRecordList.Add(strgRec);
                return strgRec.storageImage;
            }
        }
    }
}
