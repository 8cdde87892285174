// Stand-in for the DirectShow capture library (DirectX.Capture, DShowNET): there is no DirectShow here.
// It lists one audio input, one video input and the compressors that AviCapture looks for;
// Stop() writes silence for the time captured to Filename and records no picture.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DShowNET;

namespace DShowNET
{
    internal static class FilterNames
    {
        public static readonly string[] AudioInputDevices = { "Stand-in microphone" };
        public static readonly string[] VideoInputDevices = { "Stand-in camera" };
        public static readonly string[] AudioCompressors = { "PCM", "Microsoft ADPCM" };
        public static readonly string[] VideoCompressors = { "Microsoft Video 1", "DV Video Encoder", "MJPEG Compressor" };
    }
}

namespace DirectX.Capture
{
    public class Filter
    {
        internal Filter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class FilterCollection : ReadOnlyCollection<Filter>
    {
        internal FilterCollection(string[] names)
            : base(new List<Filter>(Array.ConvertAll(names, name => new Filter(name))))
        {
        }
    }

    public class Filters
    {
        public FilterCollection AudioInputDevices = new FilterCollection(FilterNames.AudioInputDevices);
        public FilterCollection VideoInputDevices = new FilterCollection(FilterNames.VideoInputDevices);
        public FilterCollection AudioCompressors = new FilterCollection(FilterNames.AudioCompressors);
        public FilterCollection VideoCompressors = new FilterCollection(FilterNames.VideoCompressors);
    }

    public class Capture : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();

        /// <summary>
        /// Both devices are ignored here, whereas the real Capture builds its DirectShow graph from
        /// them.
        /// </summary>
        public Capture(Filter videoDevice, Filter audioDevice)
        {
        }

        public Filter VideoCompressor { get; set; }
        public Filter AudioCompressor { get; set; }
        public double FrameRate { get; set; }
        public Size FrameSize { get; set; }
        /// <summary>
        /// Only stored here; the real library renders the live preview into this control.
        /// </summary>
        public Control PreviewWindow { get; set; }
        public short AudioChannels { get; set; }
        public short AudioSampleSize { get; set; }
        public int AudioSamplingRate { get; set; }
        public string Filename { get; set; }

        public bool Capturing
        {
            get { return clock.IsRunning; }
        }

        public void Start()
        {
            clock.Restart();
        }

        public void Stop()
        {
            clock.Stop();
            long bytesPerSecond = (long)AudioSamplingRate * AudioChannels * AudioSampleSize / 8;
            using (FileStream file = new FileStream(Filename, FileMode.Create, FileAccess.Write))
            {
                file.SetLength(bytesPerSecond * clock.ElapsedMilliseconds / 1000);
            }
        }

        public void Dispose()
        {
            clock.Stop();
        }
    }
}
