/*
 * Runs the console's network and media classes against one shared AsyncReceiver on loopback port
 * 55000. The receiver lives on an STA thread with its own message loop, and every event it raises
 * is written as a string into one queue. Tests run one at a time because they share that port and
 * that queue; each test reads the events it expects in order through Next. The tests cover a clip
 * sent with AviSender, the presence messages including malformed ones, the capture and player
 * classes over their stubs, and dropping a silent peer.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CastConsole.Tests
{
    /// <summary>
    /// One AsyncReceiver on the fixed port for all tests, with its form on a UI thread of its own;
    /// each event it raises is written to Events.
    /// </summary>
    public class ConsoleFixture : IDisposable
    {
        /// <summary>
        /// Tests take events in arrival order, so an event one test leaves unread would be the
        /// first that the next test reads.
        /// </summary>
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
        public readonly IPEndPoint Destination = new IPEndPoint(IPAddress.Loopback, 55000);
        public Form Form;
        public AsyncReceiver Receiver;
        private readonly Thread uiThread;

        public ConsoleFixture()
        {
            // The constructor waits on this until Start has run, so Form and Receiver are set
            // before any test uses them.
            ManualResetEvent ready = new ManualResetEvent(false);
            uiThread = new Thread(() =>
            {
                Form = new Form();
                // Reading Handle creates the window on the UI thread; Invoke in the tests and in
                // Dispose needs that handle to reach this thread.
                IntPtr handle = Form.Handle;
                Receiver = new AsyncReceiver(Form, Destination);
                Receiver.NewPeerEvent += (s, e) => Events.Add("new " + e.Name + " " + e.Address);
                Receiver.DropPeerEvent += (s, e) => Events.Add("drop " + e.Address);
                Receiver.OnHoldingEvent += (s, e) => Events.Add("hold " + e.Name + " " + e.Address);
                Receiver.OnReceivingEvent += (s, e) => Events.Add("receiving");
                Receiver.OnReceivedEvent += (s, e) => Events.Add("received " + e.FileName);
                Receiver.Start();
                ready.Set();
                // Runs a message loop with no main form until Application.ExitThread is called on
                // this thread.
                Application.Run();
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            ready.WaitOne();
            // Start() opens the clip port on the receiving thread
            for (int i = 0; i < 50 && !Array.Exists(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), ep => ep.Port == Destination.Port); i++)
            {
                // Polls at most 50 times at 100 ms, about five seconds, and then goes on whether
                // or not the listener has appeared.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Expects exactly "receiving" and then "received &lt;path&gt;", returns the file's bytes
        /// and deletes the file.
        /// </summary>
        public byte[] ReceivedClip()
        {
            Assert.Equal("receiving", Next());
            string received = Next();
            Assert.StartsWith("received ", received);
            string fileName = received.Substring("received ".Length);
            byte[] clip = File.ReadAllBytes(fileName);
            File.Delete(fileName);
            return clip;
        }

        public string Next()
        {
            string item;
            // After 5000 ms with no event this returns "none", so a missing event fails the next
            // Assert instead of blocking the test.
            return Events.TryTake(out item, 5000) ? item : "none";
        }

        public void Dispose()
        {
            // Stop and ExitThread run on the UI thread through Invoke; Join then waits for
            // Application.Run to return.
            Form.Invoke(new MethodInvoker(() =>
            {
                Receiver.Stop();
                Application.ExitThread();
            }));
            uiThread.Join();
        }
    }

    public class ConsoleTests : IClassFixture<ConsoleFixture>
    {
        private readonly ConsoleFixture console;

        public ConsoleTests(ConsoleFixture fixture)
        {
            console = fixture;
        }

        [Fact]
        public void ClipSentWithAviSenderArrivesAsTheSameBytes()
        {
            byte[] clip = new byte[300000];
            // The fixed seed 1 makes the 300000 bytes the same on every run.
            new Random(1).NextBytes(clip);
            string sent = Path.GetTempFileName();
            File.WriteAllBytes(sent, clip);

            AviSender sender = new AviSender(console.Destination);
            sender.Send(sent);
            sender.Close();

            // Send(string) deletes the file it has sent.
            Assert.False(File.Exists(sent));
            Assert.Equal(clip, console.ReceivedClip());

            // A 0xFF data byte that arrives alone does not end the clip; the last byte does
            using (TcpClient client = new TcpClient())
            {
                // NoDelay and the 200 ms pauses make each part likely to arrive as its own read.
                // The parts 1 2, FF, 3, FF yield the clip 1 2 FF 3: the lone middle FF stays data
                // and the closing FF is not kept.
                client.NoDelay = true;
                client.Connect(console.Destination);
                foreach (byte[] part in new byte[][] { new byte[] { 1, 2 }, new byte[] { 0xFF }, new byte[] { 3 }, new byte[] { 0xFF } })
                {
                    client.GetStream().Write(part, 0, part.Length);
                    Thread.Sleep(200);
                }
            }
            Assert.Equal(new byte[] { 1, 2, 0xFF, 3 }, console.ReceivedClip());
        }

        [Fact]
        public void PresenceMessagesRaiseThePeerEvents()
        {
            IPAddress address = IPAddress.Parse("192.0.2.7");
            Presence.RegisterSession(console.Destination, "alpha", address);
            Assert.Equal("new alpha 127.0.0.1", console.Next());
            Presence.HoldSession(console.Destination, "alpha", address);
            Assert.Equal("hold alpha 192.0.2.7", console.Next());
            Presence.DropSession(console.Destination, "alpha", address);
            Assert.Equal("drop 192.0.2.7", console.Next());
        }

        [Fact]
        public void MalformedPresenceMessagesAreIgnored()
        {
            using (UdpClient client = new UdpClient())
            {
                // One text has no newline and the other has an address that does not parse. The
                // valid HOLD sent after them must be the very next event, so neither of them may
                // raise one.
                foreach (string text in new string[] { "HOLD alpha 192.0.2.7", "HOLD alpha\nnot-an-address" })
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    client.Send(data, data.Length, console.Destination);
                }
            }
            Presence.HoldSession(console.Destination, "beta", IPAddress.Parse("192.0.2.8"));
            Assert.Equal("hold beta 192.0.2.8", console.Next());
        }

        [Fact]
        public void AviCaptureMakesAFile()
        {
            using (AviCapture capture = new AviCapture())
            {
                // Capture() with no arguments must return the same name that Stop later returns.
                // The stub sizes the file from the audio format AviCapture sets and the elapsed
                // milliseconds, so the 200 ms sleep gives a nonempty file.
                string started = capture.Capture();
                Thread.Sleep(200);
                string fileName = capture.Stop();
                Assert.Equal(started, fileName);
                Assert.True(new FileInfo(fileName).Length > 0);
                File.Delete(fileName);
            }
        }

        [Fact]
        public void AviPlayPlaysAFileAndDeletesIt()
        {
            // GetTempFileName creates an empty file, so the file exists and the player stub
            // reports Playing and then, about a second later, the end of the clip.
            string fileName = Path.GetTempFileName();
            BlockingCollection<PlayerStatus> states = new BlockingCollection<PlayerStatus>();
            // Runs on the UI thread because the player stub's WinForms timer ticks only on a
            // thread with a message loop.
            console.Form.Invoke(new MethodInvoker(() =>
            {
                AviPlay player = new AviPlay();
                player.PlayerStatusChangedEvent += (s, status) => states.Add(status.Status);
                // An empty file name throws ArgumentNullException before anything is played, so no
                // status event comes from it.
                Assert.Throws<ArgumentNullException>(() => player.Play(string.Empty));
                player.Play(fileName);
            }));
            PlayerStatus state;
            Assert.True(states.TryTake(out state, 5000));
            Assert.Equal(PlayerStatus.Playing, state);
            Assert.True(states.TryTake(out state, 5000));
            Assert.Equal(PlayerStatus.Stopped, state);
            Assert.False(File.Exists(fileName));
        }

        [Fact]
        public void PeerSilentForFiveSecondsIsDroppedAtTheNextClip()
        {
            // Reads the receiver's private peer table by reflection and writes to it only while
            // holding its SyncRoot.
            Hashtable peerList = (Hashtable)typeof(AsyncReceiver).GetField("peerList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(console.Receiver);
            IPAddress silent = IPAddress.Parse("192.0.2.9");
            lock (peerList.SyncRoot)
            {
                peerList[silent] = new PeerItem(silent, "gamma");
            }
            // 5100 ms passes the five-second timeout. The fresh PeerItem checked next is not timed
            // out, which shows the timeout counts from the item's creation.
            Thread.Sleep(5100);
            Assert.False(new PeerItem(silent, "gamma").IsTimeout());

            AviSender sender = new AviSender(console.Destination);
            sender.Send(new byte[] { 1, 2, 3 });
            sender.Close();
            Assert.Equal("receiving", console.Next());
            // The drop comes between "receiving" and "received", so the silent peer is removed
            // when the clip arrives, not by a timer of its own.
            Assert.Equal("drop 192.0.2.9", console.Next());
            string received = console.Next();
            Assert.StartsWith("received ", received);
            File.Delete(received.Substring("received ".Length));
            Assert.Empty(peerList);
        }
    }
}
