/*
 * Plays WAV files: Load reads synchronously, then Play sounds asynchronously.
 */
using System.IO;
using System.Media;
using Elvadex.Common.IO;

namespace Elvadex.Common
{
   public class Sounds
    {
        public static void PlayWav(string wavFile)
        {
            var player = new SoundPlayer {SoundLocation = wavFile};
            player.Load();
            player.Play();
        }

        public static void PlayMeasurementFinishedSound()
        {
            // A missing measurement-finished file is silently skipped.
            if (!File.Exists(Paths.MeasurementFinishedWav))
            {
                return;
            }
            PlayWav(Paths.MeasurementFinishedWav);
        }
    }
}
