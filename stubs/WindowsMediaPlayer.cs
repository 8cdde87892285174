// Stand-in for the Windows Media Player control (AxWMPLib, WMPLib): there is no COM here.
// It decodes nothing: play() of an existing file reports Playing, then, about a second later
// on the UI thread, MediaEnded; a file that does not exist raises MediaError.
using System;
using System.IO;
using System.Windows.Forms;
using WMPLib;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined,
        wmppsStopped,
        wmppsPaused,
        wmppsPlaying,
        wmppsMediaEnded
    }

    /// <summary>
    /// The real event arguments carry the new state in a newState field; this one carries nothing,
    /// so only playState tells the new state.
    /// </summary>
    public class _WMPOCXEvents_PlayStateChangeEvent
    {
    }

    public class _WMPOCXEvents_MediaErrorEvent
    {
        public object pMediaObject;

        public _WMPOCXEvents_MediaErrorEvent(object mediaObject)
        {
            pMediaObject = mediaObject;
        }
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);
}

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control
    {
        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;

        private readonly Timer clipTimer = new Timer();
        private WMPPlayState state = WMPPlayState.wmppsUndefined;
        private string url = string.Empty;

        public AxWindowsMediaPlayer()
        {
            Ctlcontrols = new PlayerControls(this);
            clipTimer.Interval = 1000;
            clipTimer.Tick += delegate
            {
                clipTimer.Stop();
                SetState(WMPPlayState.wmppsMediaEnded);
            };
        }

        public string URL
        {
            get { return url; }
            // Only stores the value, whereas the real control, with autoStart on by default,
            // starts playing when URL is set.
            set { url = value ?? string.Empty; }
        }

        public PlayerControls Ctlcontrols { get; private set; }

        public WMPPlayState playState
        {
            get { return state; }
        }

        public void close()
        {
            clipTimer.Stop();
            url = string.Empty;
            state = WMPPlayState.wmppsUndefined;
        }

        internal void Play()
        {
            if (!File.Exists(url))
            {
                if (MediaError != null)
                {
                    MediaError(this, new _WMPOCXEvents_MediaErrorEvent(url));
                }
                return;
            }
            SetState(WMPPlayState.wmppsPlaying);
            clipTimer.Start();
        }

        private void SetState(WMPPlayState newState)
        {
            state = newState;
            if (PlayStateChange != null)
            {
                PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent());
            }
        }
    }

    public class PlayerControls
    {
        private readonly AxWindowsMediaPlayer player;

        internal PlayerControls(AxWindowsMediaPlayer owner)
        {
            player = owner;
        }

        public void play()
        {
            player.Play();
        }
    }
}
