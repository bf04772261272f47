// Stand-in for the Android device APIs that the app's services call (no Android device or workload
// here). A plain device stand-in: the log goes to standard error, no ANDROID_ID exists, and no sound plays.
namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine($"I/{tag}: {msg}");
            // Always returns 0, whereas Android's Log.i returns the number of bytes written to the
            // log.
            return 0;
        }
    }
}

namespace Android.Content
{
    public class ContentResolver { }
}

namespace Android.App
{
    public class Context
    {
        public Android.Content.ContentResolver ContentResolver { get; } = new();
    }

    public static class Application
    {
        public static Context Context { get; } = new();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>This stand-in is no Android device: it has no ANDROID_ID.</summary>
            public static string? GetString(Android.Content.ContentResolver resolver, string name) => null;
        }
    }
}

namespace Android.Media
{
    public enum AudioUsageKind { AssistanceSonification }
    public enum AudioContentType { Sonification }
    public enum Encoding { Pcm16bit }
    public enum ChannelOut { Mono }
    public enum AudioTrackMode { Static }

    public class AudioAttributes
    {
        public class Builder
        {
            public Builder SetUsage(AudioUsageKind usage) => this;
            public Builder SetContentType(AudioContentType contentType) => this;
            public AudioAttributes Build() => new();
        }
    }

    public class AudioFormat
    {
        public class Builder
        {
            public Builder SetEncoding(Encoding encoding) => this;
            public Builder SetSampleRate(int sampleRate) => this;
            public Builder SetChannelMask(ChannelOut mask) => this;
            public AudioFormat Build() => new();
        }
    }

    public class AudioTrack : IDisposable
    {
        public class Builder
        {
            public Builder SetAudioAttributes(AudioAttributes attributes) => this;
            public Builder SetAudioFormat(AudioFormat format) => this;
            public Builder SetBufferSizeInBytes(int size) => this;
            public Builder SetTransferMode(AudioTrackMode mode) => this;
            public AudioTrack Build() => new();
        }

        /// <summary>
        /// Discards the samples and reports every requested short as written. Android's
        /// AudioTrack.write returns the count actually written or a negative error code.
        /// </summary>
        public int Write(short[] audioData, int offsetInShorts, int sizeInShorts) => sizeInShorts;
        public void Play() { }
        public void Release() { }
        public void Dispose() { }
    }
}
