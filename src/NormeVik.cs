using System;
using System.Media;
using System.IO;

namespace BlueShell
{
    /// <summary>
    /// Sound helpers for the shell: a synthesized beep, plus the standard system alert sounds.
    /// </summary>
    internal static class NormeVik
    {
        /// <summary>
        /// Builds a 16-bit mono PCM WAV at 22050 Hz in memory and plays it. frq must be between 1
        /// and 11025, or the half-period below becomes zero and the division throws.
        /// </summary>
        public static void PlayJoBeep(int frq, int samples = 4000, int lev = 8000)
        {
            int scrQ = samples * 2;
            // 36 covers the header bytes after the size field, up to the data payload.
            int fileSize = 36 + scrQ;
            MemoryStream ms = new MemoryStream();
            BinaryWriter bwr = new BinaryWriter(ms);
            // RIFF header
            bwr.Write(0x46464952);  // RIFF
            bwr.Write(fileSize);    // File size
            bwr.Write(0x45564157);  // WAVE

            // fmt subchunk
            bwr.Write(544501094);   // "fmt " identifier
            bwr.Write(16);          // Size = 16
            bwr.Write((short)1);    // PCM = 1
            bwr.Write((short)1);    // Channels = 1
            bwr.Write(22050);       // Sample Rate = 22050
            bwr.Write(44100);       // Byte Rate
            bwr.Write((short)2);    // Number of bytes per sample, including all channels = 2
            bwr.Write((short)16);   // Bit Depth = 16

            // data subchunk
            bwr.Write(1635017060);  // data chunk identifier
            bwr.Write(scrQ);        // size of audio data

            int sRate = 44100 / 4; // 11025 = half the sample rate
            // Example: frq 441 gives a = 25 samples, so one full period is 50 samples at 22050 Hz,
            // which is 441 Hz.
            int a = sRate / frq; // Half-period of the square wave, measured in samples.
            // With 4000 samples this is 166, so the level drops every 167 samples: 8000, 7200,
            // 6480, and so on, using integer math.
            int steps = samples / 24; // Number of samples for each reduction in strength.
            int count = 0; // Number of plays since the last strength reduction

            bwr.Write((short)0);

            for (int i = 1; i < samples; i ++)
            {
                // amp is taken before the level is reduced, so each new level starts on the
                // following sample.
                short amp = (short)(((i / a) & 1) == 1 ? lev : -lev);
                if (count++ == steps)
                {
                    count = 0;
                    lev = lev * 9 / 10; // Reduce volume by 10%
                }
                bwr.Write(amp);
            }

            // Rewind the stream so the player reads from the RIFF header.
            ms.Seek(0, SeekOrigin.Begin);
            SoundPlayer snd = new SoundPlayer(ms);
            snd.Load(); // read the stream now, it is closed below while the sound plays
            snd.Play();
            bwr.Close();
            ms.Close();
        }

        public static void PlayAsterisk() => SystemSounds.Asterisk.Play();
        public static void PlayExclamation() => SystemSounds.Exclamation.Play();
        /// <summary>
        /// Hand is the system error sound.
        /// </summary>
        public static void PlayError() => SystemSounds.Hand.Play();

    }
}
