// Stand-in for the sound card (a device is not rebuilt): takes the samples written to it
// and blocks for as long as a card would take to play them, discarding them.
using System.Threading;

namespace MP3Plugin
{
    internal class SoundCard
    {
        private int sampleRate;
        private int channels;

        public SoundCard(int sampleRate, int channels)
        {
            this.sampleRate = sampleRate;
            this.channels = channels;
        }

        public void Write(float[] samples, int count)
        {
            Thread.Sleep(count * 1000 / (sampleRate * channels));
        }
    }
}
