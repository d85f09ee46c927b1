// Stand-in for Android: Android.Media.MediaPlayer, MediaRecorder and MediaScannerConnection. The
// phone has a speaker and a microphone that record silence: a sound plays as a printed line (and
// ends at once); a recording is an empty file of the asked format.
using System;
using System.IO;
using Android.Content;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        private string m_source;
        private IOnCompletionListener m_completion;
        private bool m_prepared;

        public MediaPlayer()
        {
        }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            // The offset and length are ignored, and only the file name is kept for the printed
            // line.
            m_source = Path.GetFileName(fd.Path);
        }

        public void SetOnCompletionListener(IOnCompletionListener listener)
        {
            m_completion = listener;
        }

        public void Prepare()
        {
            if (m_source == null)
            {
                throw new Java.Lang.IllegalStateException("no data source");
            }
            m_prepared = true;
        }

        public void Start()
        {
            if (!m_prepared)
            {
                throw new Java.Lang.IllegalStateException("start called in state idle");
            }
            Android.Host.Phone.Say("sound: " + m_source);
            if (m_completion != null)
            {
                Android.Host.Phone.Post(() => m_completion.OnCompletion(this));
            }
        }

        public void Pause()
        {
        }

        public void Stop()
        {
            m_prepared = false;
        }

        public void Release()
        {
            m_prepared = false;
            m_source = null;
        }

        public interface IOnCompletionListener : Android.Runtime.IJavaObject
        {
            void OnCompletion(MediaPlayer mp);
        }
    }

    public class MediaRecorder : Java.Lang.Object
    {
        private string m_output;
        private bool m_recording;

        public MediaRecorder()
        {
        }

        /// <summary>
        /// These setters keep nothing and check no call order, whereas Android throws
        /// IllegalStateException when they come out of sequence.
        /// </summary>
        public void SetAudioSource(AudioSource audioSource)
        {
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
        }

        public void SetAudioEncoder(AudioEncoder audioEncoder)
        {
        }

        public void SetAudioSamplingRate(int samplingRate)
        {
        }

        public void SetAudioEncodingBitRate(int bitRate)
        {
        }

        public void SetOutputFile(string path)
        {
            m_output = path;
        }

        public void Prepare()
        {
            if (m_output == null)
            {
                throw new Java.IO.IOException("No valid output file");
            }
        }

        public void Start()
        {
            // Start works here without a prior Prepare, whereas Android throws
            // IllegalStateException.
            File.WriteAllBytes(m_output, new byte[0]);
            m_recording = true;
            Android.Host.Phone.Say("microphone: recording to " + m_output);
        }

        public void Stop()
        {
            if (!m_recording)
            {
                throw new Java.Lang.IllegalStateException("stop called in an invalid state");
            }
            m_recording = false;
        }

        public void Reset()
        {
            m_recording = false;
            m_output = null;
        }

        public void Release()
        {
            Reset();
        }
    }

    public enum AudioSource
    {
        Mic = 1,
    }

    public enum OutputFormat
    {
        ThreeGpp = 1,
        Mpeg4 = 2,
        AmrWb = 4,
    }

    public enum AudioEncoder
    {
        Aac = 3,
    }

    public class MediaScannerConnection : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is scanned and the callback is never called, whereas Android reports each path
        /// to it.
        /// </summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }

        public interface IOnScanCompletedListener : Android.Runtime.IJavaObject
        {
        }
    }
}
