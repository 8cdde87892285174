/*
 * Each public method differs only in the command word it passes to Send. Send builds the text and
 * sends it as one datagram on a new socket, which is disposed right after sending.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CastConsole
{
    /// <summary>
    /// Sends the UDP presence messages that AsyncReceiver.PeerManagement parses:
    /// "COMMAND peerName\naddress", UTF-8, one datagram each.
    /// </summary>
    public static class Presence
    {
        public static void RegisterSession(IPEndPoint destination, string peerName, IPAddress address)
        {
            Send(destination, "REGISTER", peerName, address);
        }

        public static void InviteSession(IPEndPoint destination, string peerName, IPAddress address)
        {
            Send(destination, "INVITE", peerName, address);
        }

        public static void HoldSession(IPEndPoint destination, string peerName, IPAddress address)
        {
            Send(destination, "HOLD", peerName, address);
        }

        public static void DropSession(IPEndPoint destination, string peerName, IPAddress address)
        {
            Send(destination, "DROP", peerName, address);
        }

        private static void Send(IPEndPoint destination, string commandName, string peerName, IPAddress address)
        {
            byte[] data = new UTF8Encoding().GetBytes(commandName + " " + peerName + "\n" + address);
            using (Socket socket = new Socket(destination.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                // UDP gives no delivery report, so a lost message is simply missing; CastBoard's
                // repeated REGISTER covers lost registrations.
                socket.SendTo(data, destination);
            }
        }
    }
}
