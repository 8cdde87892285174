/*
 * Runs the console window. On load it works out this machine's address, fills the device lists,
 * starts the receiver, and re-announces the console with REGISTER on every timer tick until
 * closing sends DROP. One ConsoleStatus value, changed only through SetStatus, drives the status
 * text and the record button. The button moves Defualt to Recording, sending HOLD and starting
 * capture, and Recording to Sending, stopping capture and sending the file. Receiver events then
 * move the state to Holding or Receiving, and a received file is handed to the player. The
 * player's Playing and Stopped reports move the state to Playing and back to Defualt.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CastConsole
{
    public partial class CastBoard : Form
    {
        private AsyncReceiver receiver = null;
        private AviCapture capture = new AviCapture();
        private AviPlay player = null;
        private IPEndPoint destination = null;
        private string peerName = null;
        private IPAddress localAddress = null;
        private ConsoleStatus consoleStatus = ConsoleStatus.Defualt;

        public CastBoard()
        {
            InitializeComponent();
        }

        private void CastBoard_Load(object sender, EventArgs e)
        {
            Properties.Settings settings = new Properties.Settings();
            destination = new IPEndPoint(IPAddress.Parse(settings.Destination), settings.UsePort);
            peerName = Environment.MachineName;
            // Connecting a UDP socket sends nothing; it only makes the system pick a route.
            // LocalEndPoint then gives the address of the interface that reaches the destination,
            // and that address goes into every presence message.
            using (Socket socket = new Socket(destination.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(destination);
                localAddress = ((IPEndPoint)socket.LocalEndPoint).Address;
            }

            FillDevices(audioComboBox, capture.GetAudioDevices());
            FillDevices(videoComboBox, capture.GetVideoDevices());
            capture.PreviewWindow = previewPanel;

            player = new AviPlay(axWindowsMediaPlayer);
            player.PlayerStatusChangedEvent += new PlayerStatusChangedDelegate(player_PlayerStatusChangedEvent);

            receiver = new AsyncReceiver(this, destination);
            receiver.NewPeerEvent += new NewPeerEventDelegate(receiver_NewPeerEvent);
            receiver.DropPeerEvent += new DropPeerEventDelegate(receiver_DropPeerEvent);
            receiver.OnHoldingEvent += new OnHoldingEventDelegate(receiver_OnHoldingEvent);
            receiver.OnReceivingEvent += new OnReceivingEventDelegate(receiver_OnReceivingEvent);
            receiver.OnReceivedEvent += new OnReceivedEventDelegate(receiver_OnReceivedEvent);
            receiver.Start();
            // One REGISTER goes out at once, since the timer's first tick comes only after its
            // 2000 ms interval.
            Presence.RegisterSession(destination, peerName, localAddress);
            registerTimer.Start();
        }

        /// <summary>
        /// Ticks every 2000 ms, so one lost REGISTER still leaves a 4 s gap; only two lost in a row
        /// exceed the five seconds.
        /// </summary>
        private void registerTimer_Tick(object sender, EventArgs e)
        {
            // The relaying console times out a peer that has not registered for five seconds
            Presence.RegisterSession(destination, peerName, localAddress);
        }

        private void CastBoard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer stops first so that no REGISTER can follow the DROP and announce the
            // console again.
            registerTimer.Stop();
            Presence.DropSession(destination, peerName, localAddress);
            capture.Dispose();
            player.Close();
            receiver.Stop();
        }

        private void FillDevices(ComboBox comboBox, string[] devices)
        {
            // Null leaves the box empty with no selection, so its SelectedItem later casts to a
            // null device name in recordButton_Click.
            if (devices != null)
            {
                comboBox.Items.AddRange(devices);
                comboBox.SelectedIndex = 0;
            }
        }

        private void SetStatus(ConsoleStatus status)
        {
            consoleStatus = status;
            statusLabel.Text = status.ToString();
            recordButton.Text = (status == ConsoleStatus.Recording) ? "Send" : "Record";
            // Only Defualt (labelled Record) and Recording (labelled Send) leave the button
            // enabled; Sending, Holding, Receiving and Playing disable it.
            recordButton.Enabled = (status == ConsoleStatus.Defualt || status == ConsoleStatus.Recording);
            // The repaint is forced because the send in recordButton_Click blocks the UI thread,
            // so a queued paint would show Sending only after the send had ended.
            statusStrip.Refresh();
        }

        private void recordButton_Click(object sender, EventArgs e)
        {
            if (consoleStatus == ConsoleStatus.Defualt)
            {
                // HOLD goes out before capture starts so that other consoles' OnHolding handlers
                // show this one as holding.
                Presence.HoldSession(destination, peerName, localAddress);
                capture.EnableVideo = videoCheckBox.Checked;
                capture.Capture((string)audioComboBox.SelectedItem, (string)videoComboBox.SelectedItem);
                SetStatus(ConsoleStatus.Recording);
            }
            else if (consoleStatus == ConsoleStatus.Recording)
            {
                string fileName = capture.Stop();
                // On success the state stays Sending here; only the receiver and player handlers
                // below change it afterwards.
                SetStatus(ConsoleStatus.Sending);
                AviSender aviSender = new AviSender(destination);
                try
                {
                    aviSender.Send(fileName);
                }
                catch (SocketException ex)
                {
                    // Only a SocketException returns the console to Defualt; any other exception
                    // leaves the method, and finally still closes the sender.
                    SetStatus(ConsoleStatus.Defualt);
                    MessageBox.Show(ex.Message, Text);
                }
                finally
                {
                    aviSender.Close();
                }
            }
        }

        private void receiver_NewPeerEvent(object sender, PeerEventArgs e)
        {
            string key = e.Address.ToString();
            // Rows are keyed by the address text, so a repeated report for one address adds no
            // second row; the address also fills the Address column.
            if (!peerListView.Items.ContainsKey(key))
            {
                peerListView.Items.Add(key, e.Name, -1).SubItems.Add(key);
            }
        }

        private void receiver_DropPeerEvent(object sender, PeerEventArgs e)
        {
            peerListView.Items.RemoveByKey(e.Address.ToString());
        }

        private void receiver_OnHoldingEvent(object sender, PeerEventArgs e)
        {
            // This console's own HOLD is ignored, so announcing its own recording does not disable
            // its Send button.
            if (!e.Address.Equals(localAddress))
            {
                SetStatus(ConsoleStatus.Holding);
                // Overwrites the label SetStatus just wrote so that it names the peer, as in
                // "Holding: alpha".
                statusLabel.Text = ConsoleStatus.Holding + ": " + e.Name;
            }
        }

        private void receiver_OnReceivingEvent(object sender, EventArgs e)
        {
            SetStatus(ConsoleStatus.Receiving);
        }

        private void receiver_OnReceivedEvent(object sender, ReceivedEventArgs e)
        {
            player.Play(e.FileName);
        }

        private void player_PlayerStatusChangedEvent(object sender, PlayerStatusChangedEventArgs status)
        {
            // Statuses other than Playing and Stopped leave the console state as it is.
            if (status.Status == PlayerStatus.Playing)
            {
                SetStatus(ConsoleStatus.Playing);
            }
            else if (status.Status == PlayerStatus.Stopped)
            {
                SetStatus(ConsoleStatus.Defualt);
            }
        }
    }
}
