/*
 * Callback type for HelpTimer, receiving the data object given at start.
 */
namespace MP3Plugin
{
    public delegate void onTimer(object data);
}
