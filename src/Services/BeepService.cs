/*
 * Plays short feedback beeps and vibrations. Tones are built in memory as 16-bit mono PCM samples
 * and played through a one-shot static AudioTrack on a thread-pool task, so callers never wait.
 * Errors in synthesis, playback or vibration are swallowed.
 */
using Android.Content;
using Android.Media;
using System.Threading.Tasks;

namespace CYRIVIA.Mobile.Services;

/// <summary>
/// Sesli ve titreşimli geri bildirim. Tonlar AudioTrack ile üretilip çalınır,
/// titreşim için MAUI Vibration kullanılır.
/// </summary>
public static class BeepService
{
    private const int SampleRate = 44100;

    public static void PlayTone(double frequency, int durationMs, double volume = 1.5)
    {
        // This is fire-and-forget: PlaySamples blocks its thread until the tone ends, so it runs
        // off the caller's thread.
        _ = Task.Run(() =>
        {
            try { PlaySamples(GenerateTone(frequency, durationMs, volume, 0.3)); } catch { }
        });
    }

    /// <summary>İki tonu arka planda art arda, tek parça olarak çalar.</summary>
    public static void PlayTwoTone(double freq1, int dur1Ms, double freq2, int dur2Ms, double volume = 1.5)
    {
        _ = Task.Run(() =>
        {
            try
            {
                // The first tone has no fade and the second fades over its last 40%. Joining them
                // plays both in one track without a gap between them.
                var s1 = GenerateTone(freq1, dur1Ms, volume, 0);
                var s2 = GenerateTone(freq2, dur2Ms, volume, 0.4);
                var ses = new short[s1.Length + s2.Length];
                s1.CopyTo(ses, 0);
                s2.CopyTo(ses, s1.Length);
                PlaySamples(ses);
            }
            catch { }
        });
    }

    public static void Vibrate(int durationMs)
    {
        try { Microsoft.Maui.Devices.Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(durationMs)); }
        catch { }
    }

    public static void ProductFound()  => PlayTone(1000, 300);
    public static void ProductNotFound() { PlayTwoTone(500, 150, 350, 300); Vibrate(400); }
    public static void SaveSuccess()   { PlayTwoTone(800, 250, 1200, 350); Vibrate(80); }
    public static void Error()         { PlayTone(1400, 250); Vibrate(400); }

    private static short[] GenerateTone(double frequency, int durationMs, double volume, double fadePortion)
    {
        // For example, 300 ms gives 44100 * 300 / 1000 = 13230 samples.
        int sampleCount = SampleRate * durationMs / 1000;
        var samples = new short[sampleCount];
        // With a portion of 0.3 and 13230 samples, the fade starts at sample 9261. A zero portion
        // sets fadeStart to the end, so there is no fade.
        int fadeStart = fadePortion > 0 ? (int)(sampleCount * (1 - fadePortion)) : sampleCount;
        for (int i = 0; i < sampleCount; i++)
        {
            double amplitude = volume * short.MaxValue * Math.Sin(2 * Math.PI * frequency * i / SampleRate);
            // The fade is a linear ramp from 1 at fadeStart down toward 0 at the last sample.
            if (i >= fadeStart && fadeStart < sampleCount)
                amplitude *= 1.0 - ((double)(i - fadeStart) / (sampleCount - fadeStart));
            // A volume above 1 pushes peaks past the 16-bit range. The clamp keeps each sample
            // within short limits before the cast.
            samples[i] = (short)Math.Clamp(amplitude, short.MinValue, short.MaxValue);
        }
        return samples;
    }

    private static void PlaySamples(short[] samples)
    {
        // AudioTrack.Builder için API 23 gerekir
        if (!OperatingSystem.IsAndroidVersionAtLeast(23)) return;

        AudioTrack? track = null;

        try
        {
            track = new AudioTrack.Builder()
                .SetAudioAttributes(new AudioAttributes.Builder()
                    .SetUsage(AudioUsageKind.AssistanceSonification)
                    .SetContentType(AudioContentType.Sonification)
                    .Build())
                .SetAudioFormat(new AudioFormat.Builder()
                    .SetEncoding(Android.Media.Encoding.Pcm16bit)
                    .SetSampleRate(SampleRate)
                    .SetChannelMask(ChannelOut.Mono)
                    .Build())
                .SetBufferSizeInBytes(samples.Length * 2)
                .SetTransferMode(AudioTrackMode.Static)
                .Build();

            track.Write(samples, 0, samples.Length);
            track.Play();

            // çalma bitmeden track serbest bırakılmasın
            int bekleMs = (int)((long)samples.Length * 1000 / SampleRate) + 60;
            // For example, 13230 samples wait 300 + 60 = 360 ms. The 40 ms floor covers very short
            // or empty tones.
            System.Threading.Thread.Sleep(Math.Max(40, bekleMs));
        }
        finally
        {
            try { track?.Release(); } catch { }
            track?.Dispose();
        }
    }
}
