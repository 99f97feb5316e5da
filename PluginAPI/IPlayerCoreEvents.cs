/*
 * Callbacks plugins raise to the player core: playback error, track end.
 */
namespace PluginAPI
{
    public interface IPlayerCoreEvents
    {
        void PlayingError(IAudioPlugin Sender, uint errorCode, string errorMsg);
        void PlayingEnd(IAudioPlugin Sender, AudioInfoStruct audio);
    }
}
