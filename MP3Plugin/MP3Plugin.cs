/*
 * Plays MP3 files through the NLayer decoder and reads their ID3v2.3 and ID3v2.4 text and picture
 * frames into an AudioInfoStruct. Open checks the header, builds an MpegFile, swaps it in under
 * the lock and starts one background PlayThread for it. After that, Play, Pause, Resume,
 * SetPosition and Close only change shared fields, which that thread reads under the same lock.
 * The thread decodes 50 ms blocks, scales them by the volume settings and writes them to a
 * SoundCard, and it reports a track's end or a decode error through eventTimer, whose handler
 * raises the core's events. The bass, mid, high and treble settings become a 32-band NLayer
 * equalizer each time one is set and each time a file is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using NLayer;
using PluginAPI;

namespace MP3Plugin
{
    /// <summary>
    /// Плагин MP3 для Hodyaba Player, декодирует через NLayer
    /// </summary>
    public class MP3Plugin : IAudioPlugin
    {
        private static string[] formatList = { ".mp3" };
        private static PluginVersion version = new PluginVersion("11.12.2026", 1, 0, 1, 1);

        // Кодировки текста ID3v2: Latin-1, UTF-16 с BOM, UTF-16BE, UTF-8
        private static Encoding[] textEncodings = { Encoding.GetEncoding(28591), Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.UTF8 };

        private IPlayerCoreEvents coreEvents;
        /// <summary>
        /// Carries either the exception from a failed read or the finished track's AudioInfoStruct
        /// from the play thread to eventTimer_OnTimer.
        /// </summary>
        private HelpTimer eventTimer;

        /// <summary>
        /// Guards mpegFile, isPlaying, audioInfo and the decoder's position and equalizer, and is
        /// the monitor PlayThread waits on while paused; Close and Resume pulse it so a waiting
        /// thread rechecks its condition.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Null when nothing is open; PlayThread compares its own file with this field and exits as
        /// soon as they differ.
        /// </summary>
        private MpegFile mpegFile = null;
        private bool isPlaying = false;
        private bool repeat = false;
        private AudioInfoStruct audioInfo;

        /// <summary>
        /// Volumes range from 0 to 1000, where 1000 leaves samples unchanged; the EQ settings below
        /// use the same range and start at 0.
        /// </summary>
        private int volume = 1000;
        private int leftVolume = 1000;
        private int rightVolume = 1000;
        private int bass;
        private int middleFq;
        private int highFq;
        private int treble;

        public string AutorName
        {
            get { return "zalnoRa"; }
        }
        public PluginVersion Version
        {
            get { return version; }
        }
        public string PluginName
        {
            get { return "MP3 Plugin"; }
        }
        public PluginType PluginType
        {
            get { return PluginType.AudioPlugin; }
        }
        public string[] FormatList
        {
            get { return formatList; }
        }
        public AudioInfoStruct AudioInfo
        {
            get { return audioInfo; }
        }

        /// <summary>
        /// eventTimer is created only here, so InitPlugin has to run before a track can end or fail
        /// during playback.
        /// </summary>
        public UInt32 InitPlugin(IPlayerCoreEvents coreEvents)
        {
            this.coreEvents = coreEvents;
            eventTimer = new HelpTimer(); // события уходят в поток хоста
            eventTimer.OnTimerEvent += eventTimer_OnTimer;
            return PluginErrors.E_OK;
        }

        /// <summary>
        /// Close returns E_INITERROR when nothing is open; that result is ignored, so freeing an
        /// idle plugin still reports E_OK.
        /// </summary>
        public UInt32 FreePlugin()
        {
            Close();
            return PluginErrors.E_OK;
        }

        /// <summary>
        /// An Exception means a decode failure and is reported as a format error with its message;
        /// anything else is the AudioInfoStruct passed at the end of a track.
        /// </summary>
        private void eventTimer_OnTimer(object data)
        {
            Exception error = data as Exception;
            if (error != null) coreEvents.PlayingError(this, PluginErrors.E_DATA_UNCORRECTFORMAT, error.Message);
            else coreEvents.PlayingEnd(this, (AudioInfoStruct)data);
        }

        /// <summary>
        /// Accepts a file that starts with an ID3 tag or with an MPEG frame sync, which is 0xFF
        /// followed by a byte whose top three bits are set, such as FF FB; a file shorter than
        /// three bytes is refused.
        /// </summary>
        public bool CheckFormat(string path)
        {
            byte[] head = new byte[3];
            using (FileStream stream = File.OpenRead(path))
                if (stream.Read(head, 0, 3) < 3) return false;

            // Тег ID3v2 или синхронизация фрейма MPEG
            return Encoding.ASCII.GetString(head) == "ID3" || (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0);
        }

        #region tags

        /// <summary>
        /// Opens its own MpegFile only to get the duration and disposes it before returning, so the
        /// file being played is not touched.
        /// </summary>
        public AudioInfoStruct ReadFileTags(string path)
        {
            using (MpegFile file = new MpegFile(path))
                return ReadFileTags(path, file);
        }

        private AudioInfoStruct ReadFileTags(string path, MpegFile file)
        {
            FileInfo fileInfo = new FileInfo(path);
            AudioInfoStruct info = new AudioInfoStruct(fileInfo.DirectoryName, fileInfo.Name);
            info.tagDuration = (int)file.Duration.TotalMilliseconds;

            List<TagInfo> tags = ReadID3v2(path);
            // Without an ID3v2.3 or ID3v2.4 tag, only the folder, file name and decoder duration
            // are filled in.
            if (tags == null) return info;
            info.hasTags = true;

            // When a frame id repeats, the later frame overwrites the earlier value.
            foreach (TagInfo tag in tags)
            {
                switch (tag.name)
                {
                    case "TIT2": info.tagTitle = tag.value; break;
                    case "TPE1": info.tagArtist = tag.value; break;
                    case "TALB": info.tagAlbum = tag.value; break;
                    case "TYER":
                    case "TDRC": info.tagYear = tag.value; break;
                    case "TCON": info.tagGenre = tag.value; break;
                    // Keeps the part before a slash, so "3/12" gives 3; text that does not fit a
                    // byte, such as "300", leaves tagTrackNumber at 0 because TryParse fails.
                    case "TRCK": byte.TryParse(tag.value.Split('/')[0], out info.tagTrackNumber); break;
                    case "TCOM": info.tagCompos = tag.value; break;
                    case "TPUB": info.tagPublic = tag.value; break;
                    case "TIT1": info.tagGroup = tag.value; break;
                    case "TIT3": info.tagSubtitle = tag.value; break;
                    case "TPE2": info.tagBand = tag.value; break;
                    case "TPE3": info.tagConductor = tag.value; break;
                    case "TPE4": info.tagRemix = tag.value; break;
                    case "APIC": info.tagAPIC = AlbumCoverStorage.GetImageSource(tag.binData); break;
                }
            }

            return info;
        }

        /// <summary>
        /// Читает фреймы тега ID3v2.3 или ID3v2.4
        /// </summary>
        /// <returns>Список фреймов, null если тега нет</returns>
        private static List<TagInfo> ReadID3v2(string path)
        {
            byte[] header = new byte[10];
            byte[] tag;
            using (FileStream stream = File.OpenRead(path))
            {
                // The ten-byte header holds "ID3", the major version, the revision, a flags byte
                // and a four-byte syncsafe size of the tag body that excludes the header.
                if (stream.Read(header, 0, 10) < 10 || Encoding.ASCII.GetString(header, 0, 3) != "ID3") return null;
                // Only major versions 3 and 4 are parsed; any other version is reported as no tag.
                if (header[3] != 3 && header[3] != 4) return null;
                tag = new byte[ReadSize(header, 6, true)];
                stream.Read(tag, 0, tag.Length);
            }

            bool syncSafe = header[3] == 4; // в 2.4 размеры фреймов syncsafe, в 2.3 обычные
            int pos = 0;
            // Version 2.4 gives a syncsafe extended-header size that counts its own four bytes,
            // while 2.3 gives a plain size that does not, hence the + 4; either way pos lands on
            // the first frame.
            if ((header[5] & 0x40) != 0) // расширенный заголовок
                pos = syncSafe ? ReadSize(tag, 0, true) : ReadSize(tag, 0, false) + 4;

            List<TagInfo> tags = new List<TagInfo>();
            // Each frame needs a ten-byte header made of a four-character id, a four-byte size and
            // two flag bytes, so fewer than ten remaining bytes also ends the loop.
            while (pos + 10 <= tag.Length && tag[pos] != 0) // 0 - начало заполнения
            {
                string id = Encoding.ASCII.GetString(tag, pos, 4);
                int size = ReadSize(tag, pos + 4, syncSafe);
                pos += 10;
                // A frame claiming more bytes than remain in the tag stops parsing, and the frames
                // read so far are still returned.
                if (size > tag.Length - pos) break;

                // Text frames are those whose id starts with T, APIC is kept as binary, and every
                // other frame is skipped by the pos += size below.
                if (id[0] == 'T') tags.Add(new TagInfo { name = id, value = ReadText(tag, pos, size) });
                else if (id == "APIC") tags.Add(new TagInfo { name = id, binData = ReadPicture(tag, pos, size), isBinData = true });
                pos += size;
            }

            return tags;
        }

        /// <summary>
        /// Combines four big-endian bytes using 8 or 7 bits each; the bytes 00 00 02 01 give 2 *
        /// 256 + 1 = 513 as a plain size and 2 * 128 + 1 = 257 as a syncsafe one.
        /// </summary>
        private static int ReadSize(byte[] data, int pos, bool syncSafe)
        {
            int bits = syncSafe ? 7 : 8;
            int size = 0;
            for (int i = 0; i < 4; i++)
                size = (size << bits) | data[pos + i];
            return size;
        }

        /// <summary>
        /// The text starts after the encoding byte, runs to the end of the frame and has trailing
        /// NUL terminators trimmed.
        /// </summary>
        private static string ReadText(byte[] data, int pos, int size)
        {
            // Первый байт - кодировка, BOM определяет порядок байт UTF-16
            using (StreamReader reader = new StreamReader(new MemoryStream(data, pos + 1, size - 1), textEncodings[data[pos]], true))
                return reader.ReadToEnd().TrimEnd('\0');
        }

        private static byte[] ReadPicture(byte[] data, int pos, int size)
        {
            // Кодировка, MIME тип до 0, тип картинки, описание до 0 (в UTF-16 до двух 0), картинка
            int step = data[pos] == 1 || data[pos] == 2 ? 2 : 1;
            // IndexOf finds the NUL that ends the Latin-1 MIME type; + 2 steps over that NUL and
            // the one-byte picture type to the start of the description.
            int i = Array.IndexOf(data, (byte)0, pos + 1) + 2;
            while (data[i] != 0 || (step == 2 && data[i + 1] != 0)) i += step;
            // Steps past the description's terminator, one byte for single-byte encodings and two
            // for UTF-16, so i is the first picture byte.
            i += step;

            // The picture is whatever is left of the frame: for a 100-byte frame at pos 0 whose
            // picture starts at 30, 70 bytes are copied.
            byte[] picture = new byte[pos + size - i];
            Array.Copy(data, i, picture, 0, picture.Length);
            return picture;
        }

        #endregion

        #region playback

        /// <summary>
        /// The header check and the new MpegFile both come before Close, so a refused file leaves
        /// the current track open and playing.
        /// </summary>
        public UInt32 Open(string path)
        {
            if (!CheckFormat(path)) return PluginErrors.E_PLUGIN_NOTSUPPORTFORMAT;

            MpegFile file;
            try
            {
                file = new MpegFile(path);
            }
            catch (Exception)
            {
                return PluginErrors.E_DATA_UNCORRECTFORMAT;
            }

            // Closing first disposes the old decoder and wakes the old PlayThread, which exits
            // because mpegFile no longer holds its file.
            Close();
            lock (locker)
            {
                mpegFile = file;
                audioInfo = ReadFileTags(path, file);
                // Reapplies the current EQ settings to the new decoder; playback waits until Play
                // or Resume sets isPlaying.
                UpdateEQ();
            }

            // A background thread does not keep the process alive, and it ends by itself once its
            // file is closed or replaced.
            Thread playThread = new Thread(PlayThread);
            playThread.IsBackground = true;
            playThread.Start(file);
            return PluginErrors.E_OK;
        }

        public bool IsOpen()
        {
            return mpegFile != null;
        }

        public UInt32 Close()
        {
            lock (locker)
            {
                if (mpegFile == null) return PluginErrors.E_INITERROR;
                mpegFile.Dispose();
                mpegFile = null;
                isPlaying = false;
                // Wakes a paused PlayThread so it can see that mpegFile is null and exit.
                Monitor.PulseAll(locker);
            }
            return PluginErrors.E_OK;
        }

        public UInt32 Play(bool repeat)
        {
            this.repeat = repeat;
            return Resume();
        }

        public bool IsPlay()
        {
            return isPlaying;
        }

        /// <summary>
        /// PlayThread notices the pause on its next pass through the lock, and a block it has
        /// already decoded is still written, so sound stops within about 50 ms.
        /// </summary>
        public UInt32 Pause()
        {
            lock (locker)
            {
                if (mpegFile == null) return PluginErrors.E_INITERROR;
                isPlaying = false;
            }
            return PluginErrors.E_OK;
        }

        public UInt32 Resume()
        {
            lock (locker)
            {
                if (mpegFile == null) return PluginErrors.E_INITERROR;
                isPlaying = true;
                Monitor.PulseAll(locker);
            }
            return PluginErrors.E_OK;
        }

        public int GetDuration()
        {
            lock (locker)
                return mpegFile == null ? 0 : (int)mpegFile.Duration.TotalMilliseconds;
        }

        public int GetPosition()
        {
            lock (locker)
                return mpegFile == null ? 0 : (int)mpegFile.Time.TotalMilliseconds;
        }

        /// <summary>
        /// Positions are in milliseconds from 0 to the duration, inclusive; anything else returns
        /// E_DATA_OUTOFRANGE and leaves the position unchanged.
        /// </summary>
        public UInt32 SetPosition(int position)
        {
            lock (locker)
            {
                if (mpegFile == null) return PluginErrors.E_INITERROR;
                if (position < 0 || position > mpegFile.Duration.TotalMilliseconds) return PluginErrors.E_DATA_OUTOFRANGE;
                mpegFile.Time = TimeSpan.FromMilliseconds(position);
            }
            return PluginErrors.E_OK;
        }

        /// <summary>
        /// Поток воспроизведения одного открытого файла, завершается при его закрытии
        /// </summary>
        private void PlayThread(object data)
        {
            MpegFile file = (MpegFile)data;
            SoundCard card = new SoundCard(file.SampleRate, file.Channels);
            // For 44100 Hz stereo this is 44100 / 20 * 2 = 4410 interleaved samples.
            float[] buffer = new float[file.SampleRate / 20 * file.Channels]; // 50 мс звука

            while (true)
            {
                int count;
                lock (locker)
                {
                    while (file == mpegFile && !isPlaying) Monitor.Wait(locker);
                    // Wait releases the lock while paused; once the file is closed or replaced,
                    // the thread exits without touching the disposed decoder.
                    if (file != mpegFile) return;

                    try
                    {
                        // Decoding happens under the lock, so SetPosition, SetEQ and Close never
                        // change the decoder in the middle of a read.
                        count = file.ReadSamples(buffer, 0, buffer.Length);
                    }
                    catch (Exception ex)
                    {
                        // A decode error pauses playback and reports it; continue then sends the
                        // thread back to waiting instead of retrying.
                        isPlaying = false;
                        eventTimer.Start(ex);
                        continue;
                    }

                    if (count == 0) // конец трека
                    {
                        // With repeat set, the decoder rewinds and the next pass reads from the
                        // start; otherwise playback pauses and the end event carries the track's
                        // AudioInfoStruct.
                        if (repeat) file.Time = TimeSpan.Zero;
                        else
                        {
                            isPlaying = false;
                            eventTimer.Start(audioInfo);
                        }
                        continue;
                    }

                    for (int i = 0; i < count; i++)
                    {
                        // Stereo samples are interleaved, with even indexes left and odd indexes
                        // right; with volume 500 and left 800, a left sample is scaled by 500 *
                        // 800 / 1000000 = 0.4, while mono uses the main volume only.
                        int channelVolume = file.Channels == 2 ? (i % 2 == 0 ? leftVolume : rightVolume) : 1000;
                        buffer[i] *= volume * channelVolume / 1000000f;
                    }
                }
                // Writing outside the lock lets Pause, Close and the other calls proceed while the
                // block plays; the buffer is used only by this thread.
                card.Write(buffer, count);
            }
        }

        #endregion

        #region sound settings

        /// <summary>
        /// Accepts 0 to 1000 inclusive; an out-of-range value returns E_DATA_OUTOFRANGE and keeps
        /// the old setting.
        /// </summary>
        private UInt32 SetValue(ref int setting, int value)
        {
            if (value < 0 || value > 1000) return PluginErrors.E_DATA_OUTOFRANGE;
            setting = value;
            return PluginErrors.E_OK;
        }

        /// <summary>
        /// The equalizer is rebuilt even when the value was rejected, which just reapplies the
        /// unchanged settings.
        /// </summary>
        private UInt32 SetEQValue(ref int setting, int value)
        {
            UInt32 errorCode = SetValue(ref setting, value);
            UpdateEQ();
            return errorCode;
        }

        /// <summary>
        /// Эквалайзер по 32 полосам MPEG: 0 - без изменений, 1000 - +12 дБ
        /// </summary>
        private void UpdateEQ()
        {
            float[] eq = new float[32];
            for (int band = 0; band < 32; band++)
            {
                // Band 0 follows bass, bands 1 to 3 follow middle, bands 4 to 11 follow high and
                // bands 12 to 31 follow treble.
                int value = band == 0 ? bass : band < 4 ? middleFq : band < 12 ? highFq : treble;
                // A setting of 500 gives 500 * 12 / 1000 = 6 dB for its bands, and 0 gives 0 dB.
                eq[band] = value * 12f / 1000f;
            }

            // With no file open nothing is applied; Open calls this again for each new decoder.
            lock (locker)
                if (mpegFile != null) mpegFile.SetEQ(eq);
        }

        public UInt32 SetVolume(int volume)
        {
            return SetValue(ref this.volume, volume);
        }
        public int GetVolume()
        {
            return volume;
        }

        public UInt32 SetLeftVolume(int volume)
        {
            return SetValue(ref leftVolume, volume);
        }
        public int GetLeftVolume()
        {
            return leftVolume;
        }

        public UInt32 SetRightVolume(int volume)
        {
            return SetValue(ref rightVolume, volume);
        }
        public int GetRightVolume()
        {
            return rightVolume;
        }

        public UInt32 SetBass(int value)
        {
            return SetEQValue(ref bass, value);
        }
        public int GetBass()
        {
            return bass;
        }

        public UInt32 SetMiddleFq(int value)
        {
            return SetEQValue(ref middleFq, value);
        }
        public int GetMiddleFq()
        {
            return middleFq;
        }

        public UInt32 SetHighFq(int value)
        {
            return SetEQValue(ref highFq, value);
        }
        public int GetHighFq()
        {
            return highFq;
        }

        public UInt32 SetTreble(int value)
        {
            return SetEQValue(ref treble, value);
        }
        public int GetTreble()
        {
            return treble;
        }

        #endregion
    }
}
