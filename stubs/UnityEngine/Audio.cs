// Stand-in for the Unity engine: audio clips and sources, mixer groups, and loading clips with UnityWebRequest.
// Nothing is heard: files are decoded to learn their real format and length, and a playing source only
// moves its position on with the frames.
using System;
using System.IO;
using System.Text;
using NLayer;
using NVorbis;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded }

    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, int frequency, int samples)
        {
            this.name = name;
            this.frequency = frequency;
            this.samples = samples;
        }

        public int frequency { get; }
        /// <summary>Samples per channel.</summary>
        public int samples { get; }
        public AudioDataLoadState loadState { get; private set; }

        // The file was decoded when its request completed, so the data is ready at once.
        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        // Playback state belongs to this instance only; a clone starts silent.
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private double m_Position;

        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                // A new clip starts over, and a source never plays on from the old clip's position.
                if (ReferenceEquals(m_Clip, value)) return;
                Stop();
                m_Clip = value;
            }
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => m_Playing;

        /// <summary>The play position in samples per channel; set before Play() to start there.</summary>
        public int timeSamples
        {
            get => (int)m_Position;
            set => m_Position = m_Clip ? Mathf.Clamp(value, 0, Math.Max(0, m_Clip.samples - 1)) : 0;
        }

        public void Play()
        {
            // Unity will not play without a clip or on a disabled source.
            if (!m_Clip || !isActiveAndEnabled) return;
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Position = 0;
        }

        private void Update()
        {
            if (!m_Playing) return;
            if (!m_Clip)
            {
                Stop();
                return;
            }
            m_Position += Time.unscaledDeltaTime * (double)m_Clip.frequency;
            if (m_Position < m_Clip.samples) return;
            if (loop) m_Position %= m_Clip.samples;
            else Stop();
        }

        private void OnDisable() => Stop();
    }

    namespace Audio
    {
        public class AudioMixerGroup : Object
        {
            /// <summary>Stand-in only: Unity makes groups inside mixer assets.</summary>
            public AudioMixerGroup(string name) => this.name = name;
        }
    }

    namespace Networking
    {
        public class DownloadHandler : IDisposable
        {
            // Holds nothing to release: a clip made from the download outlives its handler, as in Unity.
            public void Dispose() { }
        }

        public sealed class DownloadHandlerAudioClip : DownloadHandler
        {
            private readonly AudioType m_Type;

            // The file is always read whole, so the URI is not needed for streaming.
            public DownloadHandlerAudioClip(string uri, AudioType audioType) => m_Type = audioType;

            public bool streamAudio { get; set; }
            public bool compressed { get; set; }
            public AudioClip audioClip { get; private set; }

            public static AudioClip GetContent(UnityWebRequest www)
            {
                if (www == null) throw new ArgumentNullException(nameof(www));
                if (!(www.downloadHandler is DownloadHandlerAudioClip handler))
                    throw new InvalidOperationException("The request has no audio clip download handler.");
                if (www.result != UnityWebRequest.Result.Success)
                    throw new InvalidOperationException("The request did not succeed: " + www.error);
                return handler.audioClip;
            }

            /// <summary>Makes the clip from the file's bytes; returns null, or why the data does not decode.</summary>
            internal string Decode(string path, byte[] data)
            {
                string name = Path.GetFileName(path);
                (int frequency, int channels, long samples) format;
                try
                {
                    switch (m_Type)
                    {
                        case AudioType.WAV: format = ReadWav(data); break;
                        case AudioType.OGGVORBIS: format = ReadVorbis(data); break;
                        case AudioType.MPEG: format = ReadMpeg(data); break;
                        default: return "Cannot decode " + name + ": audio type " + m_Type + " is not supported.";
                    }
                }
                catch (Exception exception)
                {
                    return "Cannot decode " + name + " as " + m_Type + ": " + exception.Message;
                }
                if (format.frequency <= 0 || format.channels <= 0)
                    return "Cannot decode " + name + " as " + m_Type + ": no sample rate or channel count.";
                // Unity cannot make a clip without samples, and counts them in an int.
                if (format.samples <= 0 || format.samples > int.MaxValue)
                    return "Cannot decode " + name + " as " + m_Type + ": " + format.samples + " samples.";
                audioClip = new AudioClip(name, format.frequency, (int)format.samples);
                return null;
            }

            /// <summary>
            /// RIFF/WAVE: chunks of a four-letter id, a little-endian size and a body padded to an even
            /// length. PCM of 8, 16, 24 or 32 bits and 32-bit IEEE float are read, plainly or inside
            /// WAVE_FORMAT_EXTENSIBLE; unknown chunks are skipped.
            /// </summary>
            private static (int, int, long) ReadWav(byte[] data)
            {
                if (data.Length < 12 || Tag(data, 0) != "RIFF" || Tag(data, 8) != "WAVE")
                    throw new InvalidDataException("not a RIFF/WAVE file");
                int format = 0, channels = 0, frequency = 0, bits = 0;
                long at = 12;
                while (at + 8 <= data.Length)
                {
                    string id = Tag(data, (int)at);
                    long size = UInt32(data, (int)at + 4), body = at + 8;
                    if (id == "fmt ")
                    {
                        if (size < 16 || body + 16 > data.Length) throw new InvalidDataException("fmt chunk too short");
                        format = UInt16(data, (int)body);
                        channels = UInt16(data, (int)body + 2);
                        frequency = (int)Math.Min(UInt32(data, (int)body + 4), int.MaxValue);
                        bits = UInt16(data, (int)body + 14);
                        // WAVE_FORMAT_EXTENSIBLE names the real format in the first two bytes of its sub-format GUID.
                        if (format == 0xFFFE)
                        {
                            if (size < 40 || body + 40 > data.Length) throw new InvalidDataException("extensible fmt chunk too short");
                            format = UInt16(data, (int)body + 24);
                        }
                    }
                    else if (id == "data")
                    {
                        if (channels == 0) throw new InvalidDataException("no fmt chunk before the data");
                        bool pcm = format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32);
                        if (!pcm && !(format == 3 && bits == 32))
                            throw new InvalidDataException("unsupported encoding " + format + " with " + bits + " bits");
                        // A truncated file holds fewer bytes than the chunk claims; only whole samples count.
                        long bytes = Math.Min(size, data.Length - body);
                        return (frequency, channels, bytes / (channels * (bits / 8)));
                    }
                    at = body + size + (size & 1);
                }
                throw new InvalidDataException("no data chunk");
            }

            private static string Tag(byte[] data, int at) => Encoding.ASCII.GetString(data, at, 4);
            private static int UInt16(byte[] data, int at) => data[at] | data[at + 1] << 8;
            private static long UInt32(byte[] data, int at) => (uint)(data[at] | data[at + 1] << 8 | data[at + 2] << 16 | data[at + 3] << 24);

            // Every sample is decoded, which proves the whole stream is sound and counts it exactly.
            private static (int, int, long) ReadVorbis(byte[] data)
            {
                using (var reader = new VorbisReader(new MemoryStream(data), true))
                {
                    int channels = reader.Channels;
                    var buffer = new float[channels * 4096];
                    long floats = 0;
                    int read;
                    while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0) floats += read;
                    return (reader.SampleRate, channels, floats / channels);
                }
            }

            private static (int, int, long) ReadMpeg(byte[] data)
            {
                using (var file = new MpegFile(new MemoryStream(data)))
                {
                    int channels = file.Channels;
                    if (channels <= 0) throw new InvalidDataException("no MPEG audio frames");
                    var buffer = new float[channels * 4096];
                    long floats = 0;
                    int read;
                    while ((read = file.ReadSamples(buffer, 0, buffer.Length)) > 0) floats += read;
                    return (file.SampleRate, channels, floats / channels);
                }
            }
        }

        public sealed class UnityWebRequest : IDisposable
        {
            public enum Result { InProgress, Success, ConnectionError, DataProcessingError = 4 }

            internal UnityWebRequest(string url, DownloadHandler downloadHandler)
            {
                this.url = url;
                this.downloadHandler = downloadHandler;
            }

            public string url { get; }
            public DownloadHandler downloadHandler { get; }
            public Result result { get; private set; }
            public string error { get; private set; }

            /// <summary>
            /// The whole transfer happens here, so the operation is done at once and a coroutine waiting
            /// on it resumes in the next frame. Only local files can be reached.
            /// </summary>
            public UnityWebRequestAsyncOperation SendWebRequest()
            {
                Transfer();
                return new UnityWebRequestAsyncOperation { isDone = true };
            }

            private void Transfer()
            {
                if (url == null || !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ||
                    !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    Finish(Result.ConnectionError, "Cannot connect to destination host: only file:// URIs can be loaded.");
                    return;
                }
                string path = uri.LocalPath;
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(path);
                }
                catch (Exception exception)
                {
                    Finish(Result.ConnectionError, "Cannot read " + path + ": " + exception.Message);
                    return;
                }
                string problem = (downloadHandler as DownloadHandlerAudioClip)?.Decode(path, data);
                Finish(problem == null ? Result.Success : Result.DataProcessingError, problem);
            }

            private void Finish(Result outcome, string message)
            {
                result = outcome;
                error = message;
            }

            // Transfers finish inside SendWebRequest, so there is never one in progress to abort.
            public void Abort() { }

            public void Dispose() => downloadHandler?.Dispose();
        }

        public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

        public static class UnityWebRequestMultimedia
        {
            public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
                new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
