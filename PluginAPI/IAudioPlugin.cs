/*
 * Defines what an audio back end must provide for the player to open, play, control and query a
 * file. InitPlugin hands the plugin the IPlayerCoreEvents object it reports playback errors and
 * track end to.
 */
using System;
using PluginAPI;

namespace PluginAPI
{
    public interface IAudioPlugin : IPluginBase
    {
        /// <summary>
        /// The file formats this plugin handles; CheckFormat answers for one path.
        /// </summary>
        string[] FormatList { get; }
        bool CheckFormat(string path);
        UInt32 Open(string path);
        bool IsOpen();
        UInt32 Play(bool repeat);
        bool IsPlay();
        UInt32 Pause();
        UInt32 Resume();
        UInt32 Close();
        UInt32 SetVolume(int volume);
        int GetVolume();
        UInt32 SetLeftVolume(int volume);
        int GetLeftVolume();
        UInt32 SetRightVolume(int volume);
        int GetRightVolume();
        int GetDuration();
        int GetPosition();
        UInt32 SetPosition(int position);
        UInt32 SetTreble(int value);
        int GetTreble();
        UInt32 SetBass(int value);
        int GetBass();
        UInt32 SetMiddleFq(int value);
        int GetMiddleFq();
        UInt32 SetHighFq(int value);
        int GetHighFq();
        AudioInfoStruct AudioInfo { get; }

        UInt32 InitPlugin(IPlayerCoreEvents coreEvents);
        UInt32 FreePlugin();
    }
}
