/*
 * Event payloads: ReceivedEventArgs carries the path of a received temp file, and PeerEventArgs
 * wraps a PeerItem built from an address and name, exposing both read-only.
 */
using System.Net;

namespace CastConsole
{
    public class ReceivedEventArgs
    {
	    private string fileName = null;
	    public ReceivedEventArgs(string fileName)
	    {
		    this.fileName = fileName;
	    }
	    public ReceivedEventArgs()
	    {}
	    public string FileName
	    {
		    get
		    {
			    return fileName;
		    }
	    }
    }
    public class PeerEventArgs
    {
        private PeerItem peer = null;

        public PeerEventArgs()
        {
            peer = new PeerItem();
        }

        public PeerEventArgs(IPAddress address, string peerName)
        {
            // The PeerItem constructor stores the name directly, so a null name, as passed for
            // drops, is kept without the PeerName setter's check.
            peer = new PeerItem(address, peerName);
        }

        public IPAddress Address
        {
            get
            {
                return peer.Address;
            }
        }

        public string Name
        {
            get
            {
                return peer.PeerName;
            }
        }

        public PeerItem Peer
        {
            get
            {
                return peer;
            }
        }
    }
}
