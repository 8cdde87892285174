/*
 * Moves media as AVI files through temp paths. AviReceiver accepts one TCP connection at a time
 * and spools its bytes into a new temp file. AviPlay plays a file in a Windows Media Player
 * control and deletes it once playback stops or ends, reporting state through
 * PlayerStatusChangedEventArgs. AviCapture records from DirectShow audio devices, and video
 * devices if enabled, into a temp AVI through DirectX.Capture. Devices and compressors are chosen
 * by name, falling back to the first device or a ranked list of codec names.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AxWMPLib;
using System.Windows.Forms;
using WMPLib;
using DShowNET;
using DirectX.Capture;
using System.Drawing;

namespace CastConsole
{
    class SocketState
    {
        public Socket workSocket = null;
        public string fileName = null;
    }
    class AviReceiver : IDisposable
    {
        private readonly int DestinationPort = 55000;
        private const string fileExtension = ".avi";

        private Socket socket = null;
        public AviReceiver(IPEndPoint destIP)
        {
            // Replaces the 55000 starting value with the UsePort setting; a readonly field may
            // still be assigned inside the constructor.
            DestinationPort = new Properties.Settings().UsePort;
            socket = new Socket(destIP.AddressFamily, SocketType.Stream,
                                    ProtocolType.Tcp);
            socket.ReceiveBufferSize = 65536;
            if (socket.AddressFamily == AddressFamily.InterNetwork)
            {
                socket.Bind(new IPEndPoint(IPAddress.Any, DestinationPort));
            }
            else if (socket.AddressFamily == AddressFamily.InterNetworkV6)
            {
                socket.Bind(new IPEndPoint(IPAddress.IPv6Any, DestinationPort));
                // A multicast IPv6 destination makes the socket join that group.
                if (destIP.Address.IsIPv6Multicast)
                {
                    socket.SetSocketOption(SocketOptionLevel.IPv6,
                    SocketOptionName.AddMembership,
                    new IPv6MulticastOption(destIP.Address));
                }
            }
            // Requests a backlog of one pending connection, matching Receive's
            // one-connection-at-a-time handling.
            socket.Listen(1);
        }

        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            if (socket != null)
            {
                // The multicast group is left only when the socket's own local address is
                // multicast.
                if (socket.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    if (((IPEndPoint)socket.LocalEndPoint).Address.IsIPv6Multicast)
                    {
                        socket.SetSocketOption(SocketOptionLevel.IPv6,
                        SocketOptionName.DropMembership,
                        new IPv6MulticastOption(((IPEndPoint)socket.LocalEndPoint).Address));
                    }
                }
                socket.Close();
            }
        }

        /// <summary>
        /// Blocks in Accept, then appends chunks to a new temp file until Receive returns 0, which
        /// means the sender closed its side; the final zero-length write adds nothing. One
        /// connection becomes one file, which is left in place for the caller.
        /// </summary>
        public string Receive()
        {
            Socket cli = socket.Accept();

            // CreateNew fails instead of overwriting if the random name already exists.
            // FileShare.Read lets others read the file while it is written.
            FileStream myFile = new FileStream(GetTempFile(),
                                               FileMode.CreateNew,
                                               FileAccess.Write,
                                               FileShare.Read);
	
            byte[] buf = new byte[65536];
	
            int size = cli.Receive(buf, buf.Length, SocketFlags.None);
            myFile.Write(buf, 0, size);
            while (size > 0)
            {
                size = cli.Receive(buf, buf.Length, SocketFlags.None);
                myFile.Write(buf, 0, size);
            }
            // FINは切断前の最後の1バイトなので、書き込んだFINを取り除く
            if (myFile.Length > 0)
            {
                // For example, 1001 bytes received leave a 1000-byte file.
                myFile.SetLength(myFile.Length - 1);
            }
            myFile.Close();
            cli.Shutdown(SocketShutdown.Both);
            cli.Disconnect(true);		// ソケットの再利用
            cli.Close();
            // Name stays readable after Close, so the path can come from the closed stream.
            return myFile.Name;
        }

        private string GetTempFile()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + fileExtension);
        }
    }
    /// <summary>
    /// Carries the state AviPlay reports; the parameterless constructor leaves it at Standby.
    /// </summary>
    public class PlayerStatusChangedEventArgs
    {
        PlayerStatus pStatus = PlayerStatus.Standby;
        public PlayerStatusChangedEventArgs()
        { }
        public PlayerStatusChangedEventArgs(PlayerStatus status)
        {
            pStatus = status;
        }
        public PlayerStatus Status
        {
            get
            {
                return pStatus;
            }
        }
    }

    /// <summary>
    /// The file given to Play is treated as disposable: Close deletes it once playback stops or
    /// ends.
    /// </summary>
    class AviPlay
    {
        public event PlayerStatusChangedDelegate PlayerStatusChangedEvent;

        AxWindowsMediaPlayer player = null;

        public AviPlay()
        {
            Initialize(new AxWindowsMediaPlayer());
        }

        public AviPlay(AxWindowsMediaPlayer wmp)
        {
            Initialize(wmp);
        }

        private void Initialize(AxWindowsMediaPlayer wmp)
        {
            player = wmp;
            player.PlayStateChange += new _WMPOCXEvents_PlayStateChangeEventHandler(player_PlayStateChange);
            player.MediaError += new _WMPOCXEvents_MediaErrorEventHandler(player_MediaError);
        }

        void player_MediaError(object sender, _WMPOCXEvents_MediaErrorEvent e)
        {
            System.Diagnostics.Debug.WriteLine("Media read error.");
            System.Diagnostics.Debug.WriteLine(e.pMediaObject.ToString());
        }

        /// <summary>
        /// Null and empty names both raise ArgumentNullException. Setting URL loads the file and
        /// play starts it.
        /// </summary>
        public void Play(string fileName)
        {
            if (fileName == null || fileName == string.Empty)
            {
                throw new ArgumentNullException("fileName");
            }
            player.URL = fileName;
            player.Ctlcontrols.play();
        }

        public void Close()
        {
            if (player != null)
            {
                // URL is read before close() so the path is still known for the delete. Any
                // failure while deleting is swallowed.
                string FileName = player.URL;
                player.close();
                try
                {
                    if (System.IO.File.Exists(FileName))
                    {
                        System.IO.File.Delete(FileName);
                    }
                }
                catch
                { }
            }
        }

        private void OnPlayerStatusChanged(PlayerStatus status)
        {
            if (PlayerStatusChangedEvent != null)
            {
                PlayerStatusChangedEvent(this, new PlayerStatusChangedEventArgs(status));
            }
        }

        /// <summary>
        /// Switches on the control's current playState rather than the event argument. Stopped and
        /// MediaEnded both close the player and delete the file before raising Stopped. Paused and
        /// any other state raise nothing.
        /// </summary>
        private void player_PlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            switch (player.playState)
            {
                case WMPPlayState.wmppsStopped:
                case WMPPlayState.wmppsMediaEnded:
                    Close();
                    OnPlayerStatusChanged(PlayerStatus.Stopped);
                    break;

                case WMPPlayState.wmppsPlaying:
                    OnPlayerStatusChanged(PlayerStatus.Playing);
                    break;

                case WMPPlayState.wmppsPaused:
                    break;
            }
        }
    }
    /// <summary>
    /// EnableVideo should be set before Capture, because GetCapture reads it when building the
    /// Capture object. PreviewWindow is read at that point too, and a later value is still
    /// forwarded.
    /// </summary>
    class AviCapture : IDisposable
    {
        private const string fileExtension = ".avi";

        private Capture cap = null;
        private Control preview = null;
        private bool enableVideo = false;

        public AviCapture()
        { }

        public void Dispose()
        {
            if (cap != null)
            {
                cap.Dispose();
            }
        }

        public Control PreviewWindow
        {
            set
            {
                preview = value;
                if (cap != null)
                {
                    cap.PreviewWindow = preview;
                }
            }
            get
            {
                return preview;
            }
        }

        public bool EnableVideo
        {
            set
            {
                enableVideo = value;
            }
            get
            {
                return enableVideo;
            }
        }

        public string Capture()
        {
            return Capture(string.Empty, string.Empty);
        }

        /// <summary>
        /// Builds a new Capture for the named devices on every call and returns the new temp path
        /// at once; recording continues until Stop.
        /// </summary>
        public string Capture(string audioDevice, string videoDevice)
        {
            cap = GetCapture(audioDevice, videoDevice);
            cap.Filename = GetTempFile();
            cap.Start();
            return cap.Filename;
        }

        /// <summary>
        /// Only while recording does this return the path and release the Capture. Otherwise it
        /// returns null and leaves cap as it was.
        /// </summary>
        public string Stop()
        {
            if (cap != null && cap.Capturing == true)
            {
                string fileName = cap.Filename;
                cap.Stop();
                cap.Dispose();
                cap = null;
                return fileName;
            }
            return null;
        }

        public string[] GetAudioDevices()
        {
            Filters filters = new Filters();
            return GetFilterNameList(filters.AudioInputDevices);
        }

        public string[] GetVideoDevices()
        {
            Filters filters = new Filters();
            return GetFilterNameList(filters.VideoInputDevices);
        }

        #region Auxiliary Module
        /// <summary>
        /// Returns null rather than an empty array when there are no filters, so callers of
        /// GetAudioDevices and GetVideoDevices must check for null.
        /// </summary>
        private string[] GetFilterNameList(FilterCollection fc)
        {
            string[] filterNameList = null;
            if (fc.Count == 0)
            {
                return null;
            }
            filterNameList = new string[fc.Count];
            for (int i = 0; i < fc.Count; i++)
            {
                filterNameList[i] = fc[i].Name;
            }
            return filterNameList;
        }

        private Capture GetCapture()
        {
            return GetCapture(string.Empty, string.Empty);
        }

        /// <summary>
        /// The audio format is mono, 16-bit, 44100 Hz in every case. Frame rate, frame size, video
        /// compressor and preview are applied only when a video device was found.
        /// </summary>
        private Capture GetCapture(string audioDevice, string videoDevice)
        {
            Filter AudioDevice = GetAudioDevice(audioDevice);
            Filter AudioCompressor = GetAudioCompressor();
            Filter VideoDevice = GetVideoDevice(videoDevice);
            Filter VideoCompressor = GetVideoCompressor();
            Capture capture = new Capture(VideoDevice, AudioDevice);

            if (VideoDevice != null)
            {
                capture.VideoCompressor = VideoCompressor;
                capture.FrameRate = 15;
                capture.FrameSize = new Size(320, 240);
                capture.PreviewWindow = PreviewWindow;
            }
            capture.AudioCompressor = AudioCompressor;
            capture.AudioChannels = 1;
            capture.AudioSampleSize = 16;
            capture.AudioSamplingRate = 44100;
            return capture;
        }

        private Filter GetAudioDevice()
        {
            foreach (Filter audioDevice in new Filters().AudioInputDevices)
            {
                return audioDevice;
            }
            return null;
        }

        /// <summary>
        /// An exact name match wins. If none matches, the first audio input device is used, or null
        /// when there is none.
        /// </summary>
        private Filter GetAudioDevice(string audioDeviceName)
        {
            foreach (Filter audioDevice in new Filters().AudioInputDevices)
            {
                if (audioDevice.Name == audioDeviceName)
                {
                    return audioDevice;
                }
            }
            return GetAudioDevice();
        }

        /// <summary>
        /// Microsoft ADPCM is taken as soon as it is seen, and PCM is kept only as a fallback. So
        /// the order PCM then Microsoft ADPCM yields ADPCM, and with neither present the result is
        /// null.
        /// </summary>
        private Filter GetAudioCompressor()
        {
            Filter audioCompressor = null;
            foreach (Filter AudioCompressor in new Filters().AudioCompressors)
            {
                if (AudioCompressor.Name == "Microsoft ADPCM")
                {
                    audioCompressor = AudioCompressor;
                    break;
                }
                else if (AudioCompressor.Name == "PCM")
                {
                    audioCompressor = AudioCompressor;
                }
            }
            return audioCompressor;
        }

        private Filter GetVideoDevice()
        {
            if (EnableVideo)
            {
                foreach (Filter VideoDevice in new Filters().VideoInputDevices)
                {
                    return VideoDevice;
                }
            }
            return null;
        }

        /// <summary>
        /// With EnableVideo false this returns null. Otherwise an exact name match wins, then the
        /// first video input device.
        /// </summary>
        private Filter GetVideoDevice(string videoDeviceName)
        {
            if (EnableVideo)
            {
                foreach (Filter videoDevice in new Filters().VideoInputDevices)
                {
                    if (videoDevice.Name == videoDeviceName)
                    {
                        return videoDevice;
                    }
                }
            }
            return GetVideoDevice();
        }

        /// <summary>
        /// MJPEG Compressor ends the search, DV Video Encoder replaces any earlier pick, and
        /// Microsoft Video 1 is taken only if nothing is picked yet. Both the order Microsoft Video
        /// 1 then DV and the order DV then Microsoft Video 1 end with DV.
        /// </summary>
        private Filter GetVideoCompressor()
        {
            Filter videoCompressor = null;
            foreach (Filter VideoCompressor in new Filters().VideoCompressors)
            {
                if (VideoCompressor.Name == "MJPEG Compressor")
                {
                    videoCompressor = VideoCompressor;
                    break;
                }
                else if (VideoCompressor.Name == "DV Video Encoder")
                {
                    videoCompressor = VideoCompressor;
                }
                else if (VideoCompressor.Name == "Microsoft Video 1" && videoCompressor == null)
                {
                    videoCompressor = VideoCompressor;
                }
            }
            return videoCompressor;
        }

        private string GetTempFile()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + fileExtension);
        }
        #endregion Auxiliary Module
    }
}
