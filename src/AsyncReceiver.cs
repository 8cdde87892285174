/*
 * Relays media files among peers on the local network using two background threads that share
 * peerList. The first thread reads UDP text commands that register, invite, drop or hold peers,
 * and keeps a Hashtable of PeerItem entries. The second thread is started by Start. It takes each
 * incoming file from AviReceiver and copies its bytes to every peer that has not timed out. Every
 * UI event is queued onto the form's thread with BeginInvoke, so handlers may touch controls. Stop
 * aborts both threads, and each thread's abort handler closes its own socket or receiver.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace CastConsole
{
    public class AsyncReceiver
    {
        public event NewPeerEventDelegate NewPeerEvent;
        public event DropPeerEventDelegate DropPeerEvent;
        public event OnHoldingEventDelegate OnHoldingEvent;
        public event OnReceivingEventDelegate OnReceivingEvent;
        public event OnReceivedEventDelegate OnReceivedEvent;

        /// <summary>
        /// Port used for two things: binding the UDP presence socket, and as the target port when
        /// files are forwarded to peers.
        /// </summary>
        private const int DestinationPort = 55000;

        /// <summary>
        /// BeginInvoke on this form queues every event raise onto the UI thread. In WinForms that
        /// call needs the form's handle to exist before the worker threads raise anything.
        /// </summary>
        private Form mainThread = null;		// メインスレッドオブジェクト
        private IPEndPoint LocalIP = null;
        private IPEndPoint DestinationIP = null;

        private AviReceiver receiver = null;
        /// <summary>
        /// Maps each peer IPAddress to its PeerItem. The presence thread adds and removes entries,
        /// and the routing thread reads them and removes timed-out ones.
        /// </summary>
        private Hashtable peerList = new Hashtable();

        private Socket presence = null;
        private Thread presenceThread = null;
        private Socket receiveSocket = null;
        private Thread receiveThread = null;

        /// <summary>
        /// LocalIP is the wildcard address of the destination's family, and it must be set before
        /// GetPresenceSocket binds to it. The presence thread starts here, so peer commands are
        /// handled even before Start is called.
        /// </summary>
        public AsyncReceiver(Form form, IPEndPoint destEP)
        {
            mainThread = form;
            DestinationIP = destEP;
            if (DestinationIP.AddressFamily == AddressFamily.InterNetworkV6)
            {
                LocalIP = new IPEndPoint(IPAddress.IPv6Any, DestinationPort);
            }
            else if (DestinationIP.AddressFamily == AddressFamily.InterNetwork)
            {
                LocalIP = new IPEndPoint(IPAddress.Any, DestinationPort);
            }
            presence = GetPresenceSocket(DestinationIP);
            receiveSocket = GetReceiveSocket(DestinationIP);

            presenceThread = new Thread(this.PeerManagement);
            presenceThread.IsBackground = true;
            presenceThread.Start();
        }

        /// <summary>
        /// Stop relies on this having been called, because receiveThread is only assigned here.
        /// </summary>
        public void Start()
        {
            receiveThread = new Thread(this.Routing);
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        /// <summary>
        /// Aborting raises ThreadAbortException inside each thread. The catch blocks in
        /// PeerManagement and Routing then close the presence socket and the AviReceiver, so only
        /// receiveSocket is closed here directly.
        /// </summary>
        public void Stop()
        {
            presenceThread.Abort();
            receiveThread.Abort();
            receiveSocket.Close();
        }

        /// <summary>
        /// Each On* helper raises its event only when a handler is attached. The worker threads
        /// call them through BeginInvoke, so they run on the form's thread.
        /// </summary>
        private void OnAddPeer(IPAddress address, string peerName)
        {
            if (NewPeerEvent != null)
            {
                NewPeerEvent(this, new PeerEventArgs(address, peerName));
            }
        }

        private void OnDropPeer(IPAddress address)
        {
            if (DropPeerEvent != null)
            {
                // The name is passed as null. PeerItem's two-argument constructor stores it
                // without the PeerName setter's check, so handlers see a null Name.
                DropPeerEvent(this, new PeerEventArgs(address, null));
            }
        }

        private void OnHolding(IPAddress address, string peerName)
        {
            if (OnHoldingEvent != null)
            {
                OnHoldingEvent(this, new PeerEventArgs(address, peerName));
            }
        }

        private void OnReceived(string fileName)
        {
            if (OnReceivedEvent != null)
            {
                OnReceivedEvent(this, new ReceivedEventArgs(fileName));
            }
        }

        private void OnReceiving()
        {
            if (OnReceivingEvent != null)
            {
                OnReceivingEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Bundles the payload and its target for one queued send, because a WaitCallback carries a
        /// single state object.
        /// </summary>
        private class AsyncSendingData
        {
            public byte[] Data = null;
            public IPEndPoint EndPoint = null;
            public AsyncSendingData()
            { }
            public AsyncSendingData(byte[] data, IPEndPoint endPoint)
            {
                Data = data;
                EndPoint = endPoint;
            }
        }

        private void AsyncSend(byte[] data, IPEndPoint Destination)
        {
            // Each send runs on a thread-pool thread, so a slow peer does not hold up the routing
            // loop or the other peers.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.Send), new AsyncSendingData(data, Destination));
        }

        /// <summary>
        /// Opens a new AviSender for each send and closes it in finally whether or not Send threw.
        /// Exceptions only reach the debug output, so a failed delivery is not reported to the UI.
        /// </summary>
        private void Send(object stateInfo)
        {
            AviSender sender = null;
            try
            {
                AsyncSendingData Data = (AsyncSendingData)stateInfo;
                sender = new AviSender(Data.EndPoint);
                sender.Send(Data.Data);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                if (sender != null)
                {
                    sender.Close();
                }
            }
        }

        /// <summary>
        /// Delegate types matching each On* helper's signature, needed to hand the helpers to
        /// Control.BeginInvoke.
        /// </summary>
        private delegate void OnReceivingDelegate();
        private delegate void OnReceivedDelegate(string fileName);
        private delegate void OnAddPeerDelegate(IPAddress address, string peerName);
        private delegate void OnDropPeerDelegate(IPAddress address);
        private delegate void OnHoldingDelegate(IPAddress address, string peerName);

        /// <summary>
        /// Each pass runs in order. Receive blocks until one whole file has landed in a temp path,
        /// and the UI gets OnReceiving. The file is then read fully into memory and queued for
        /// every live peer. Finally OnReceived hands the path to the UI.
        /// </summary>
        private void Routing()
        {
            try
            {
                receiver = new AviReceiver(LocalIP);
                while (true)
                {
                    byte[] data = null;
                    string fileName = receiver.Receive();
                    mainThread.BeginInvoke(new OnReceivingDelegate(OnReceiving), null);

                    using (FileStream stream = new FileStream(fileName, FileMode.Open))
                    {
                        data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        stream.Close();
                    }
                    lock (peerList.Keys.SyncRoot)
                    {
                        // Iterates over a copy of the keys, because removing from a Hashtable
                        // while enumerating it directly throws InvalidOperationException.
                        foreach (IPAddress address in new ArrayList(peerList.Keys))
                        {
                            try
                            {
                                // A peer five or more seconds past its heartbeat is removed and
                                // reported as dropped instead of being sent the file.
                                if (!((PeerItem)peerList[address]).IsTimeout())
                                {
                                    // Files go to the peer's address on DestinationPort, whatever
                                    // port the peer's command came from.
                                    AsyncSend(data, new IPEndPoint(address, DestinationPort));
                                }
                                else
                                {
                                    // 切断
                                    peerList.Remove(address);
                                    mainThread.BeginInvoke(new OnDropPeerDelegate(this.OnDropPeer), address);
                                }
                            }
                            catch (SocketException soc)
                            {
                                Debug.WriteLine(soc.ToString());
                            }
                        }
                    }
                    // Raised once all sends are queued; the sends themselves may still be running
                    // on the thread pool.
                    mainThread.BeginInvoke(new OnReceivedDelegate(OnReceived), fileName);
                }
            }
            catch (ThreadAbortException)
            {
                // Only an abort is caught here, so the receiver is closed on the path that Stop
                // takes.
                if (receiver != null)
                {
                    receiver.Close();
                }
            }
        }

        /// <summary>
        /// Each datagram is read as UTF-8 text in the form "COMMAND name\naddress". The command
        /// ends at the first space, the name runs to the next newline, and everything after the
        /// first newline must parse as an IP address, or the datagram is skipped. Example: "HOLD
        /// cam1\n" followed by an address has its space at 4, giving commandName "HOLD". The
        /// newline is at 9, so peerName is the 4 characters from index 5, "cam1".
        /// </summary>
        private void PeerManagement()
        {
            try
            {
                while (true)
                {
                    // ReceiveFrom overwrites this endpoint with the sender's, so its starting
                    // value only fixes the address family.
                    EndPoint peekEP = new IPEndPoint(LocalIP.Address, LocalIP.Port);
                    IPEndPoint remoteEP = null;
                    StringBuilder command = new StringBuilder(128);
                    // Sized to the 65536-byte receive buffer set in GetPresenceSocket, which is
                    // enough for any single UDP datagram.
                    byte[] peek = new byte[presence.ReceiveBufferSize];
                    int size = presence.ReceiveFrom(peek, peek.Length, SocketFlags.None, ref peekEP);
                    remoteEP = (IPEndPoint)peekEP;
                    command.Append(new UTF8Encoding().GetString(peek, 0, size));
                    string strCommand = command.ToString();
                    int spaceIndex = strCommand.IndexOf(' ');
                    if (spaceIndex < 0)
                    {
                        continue;
                    }
                    string commandName = strCommand.Substring(0, spaceIndex);
                    int nameEnd = strCommand.IndexOf('\n', commandName.Length + 1);
                    if (nameEnd < 0)
                    {
                        continue;
                    }
                    string peerName = strCommand.Substring(commandName.Length + 1, nameEnd - commandName.Length - 1);
                    IPAddress peerIP;
                    if (!IPAddress.TryParse(strCommand.Substring(strCommand.IndexOf('\n') + 1), out peerIP))
                    {
                        continue;
                    }

                    // REGISTER keys the peer by the datagram's source address, not the address in
                    // the text, and senders on loopback are not stored. The UI is told of the new
                    // peer whether or not it was stored.
                    if (commandName == "REGISTER")
                    {
                        lock (peerList.SyncRoot)
                        {
                            if (!IPAddress.IsLoopback(remoteEP.Address))
                            {
                                PeerItem peer = new PeerItem(remoteEP.Address, peerName);
                                // The entry is stored and then removed again if the source matches
                                // any of this host's addresses. If the host reports no addresses,
                                // the peer is never stored.
                                foreach (IPAddress myAddress in Dns.GetHostAddresses(Dns.GetHostName()))
                                {
                                    peerList[peer.Address] = peer;
                                    if (myAddress.Equals(peer.Address))
                                    {
                                        peerList.Remove(peer.Address);
                                        break;
                                    }
                                }
                            }
                            foreach (IPAddress destAddress in peerList.Keys)
                            {
                                // Every stored peer is invited on DestinationIP.Port, which need
                                // not equal DestinationPort.
                                Presence.InviteSession(new IPEndPoint(destAddress, DestinationIP.Port), peerName, remoteEP.Address);
                            }
                        }
                        mainThread.BeginInvoke(new OnAddPeerDelegate(OnAddPeer), remoteEP.Address, peerName);
                    }
                    else if (commandName == "INVITE")
                    {
                        // INVITE only reports the named peer to the UI. It does not enter
                        // peerList, so files are not forwarded to it.
                        mainThread.BeginInvoke(new OnAddPeerDelegate(OnAddPeer), peerIP, peerName);
                    }
                    else if (commandName == "DROP")
                    {
                        lock (peerList.SyncRoot)
                        {
                            // Removes by the address in the text, which may differ from the
                            // sender's address.
                            peerList.Remove(peerIP);
                        }
                        mainThread.BeginInvoke(new OnDropPeerDelegate(OnDropPeer), peerIP);
                    }
                    else if (commandName == "HOLD")
                    {
                        // HOLD is passed on to every stored peer and then reported to the UI.
                        lock (peerList.SyncRoot)
                        {
                            foreach (IPAddress destAddress in peerList.Keys)
                            {
                                Presence.HoldSession(new IPEndPoint(destAddress, DestinationIP.Port), peerName, peerIP);
                            }
                        }
                        mainThread.BeginInvoke(new OnHoldingDelegate(OnHolding), peerIP, peerName);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                presence.Close();
            }
        }

        /// <summary>
        /// Binds to LocalIP, so datagrams sent to DestinationPort on any local address arrive here.
        /// </summary>
        private Socket GetPresenceSocket(IPEndPoint destEP)
        {
            Socket socket = new Socket(destEP.AddressFamily, SocketType.Dgram,
                                       ProtocolType.Udp);
            socket.ReceiveBufferSize = 65536;
            socket.Bind(LocalIP);
            return socket;
        }

        /// <summary>
        /// An unbound TCP socket with 64 KiB buffers; Stop closes it.
        /// </summary>
        private Socket GetReceiveSocket(IPEndPoint destEP)
        {
            Socket socket = new Socket(destEP.AddressFamily, SocketType.Stream,
                                       ProtocolType.Tcp);
            socket.ReceiveBufferSize = 65536;
            socket.SendBufferSize = 65536;
            return socket;
        }
    }
}
