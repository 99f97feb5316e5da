/*
 * Relays plugin callbacks to the owning PlayerCore, which raises its public end and error events.
 */
using PluginAPI;

namespace PlayerCore
{
    class PlayerCoreEvents : IPlayerCoreEvents
    {
        private PlayerCore core;
        public PlayerCoreEvents(PlayerCore core)
        {
            this.core = core;
        }

        public void PlayingError(IAudioPlugin Sender, uint errorCode, string errorMsg)
        {
            core.RunPlayErrorEvent(Sender, errorCode, errorMsg);
            // The sender is paused only after the core's error handlers have returned.
            Sender.Pause();
        }

        public void PlayingEnd(IAudioPlugin Sender, AudioInfoStruct audio)
        {
            core.RunPlayEndEvent(Sender, audio);
        }
    }
}
