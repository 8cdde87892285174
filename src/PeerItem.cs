/*
 * Holds one peer's address, name and last heartbeat time. The heartbeat counts from construction
 * until SetHeartbeat is called, and the default item uses the IPv6 loopback address with an empty
 * name.
 */
using System;
using System.Net;

namespace CastConsole
{
    public class PeerItem
    {
        private IPAddress ip = IPAddress.IPv6Loopback;
        private string name = string.Empty;
        private DateTime HeartbeatTime = DateTime.Now;

        public PeerItem()
        {}

        public PeerItem(IPAddress address, string peerName)
        {
            ip = address;
            name = peerName;
        }

        public void SetHeartbeat()
        {
            HeartbeatTime = DateTime.Now;
        }

        public bool IsTimeout()
	{
		// Uses local time since the last heartbeat. For example, an item stamped 4.9 seconds ago
		// is live, and one stamped 5 seconds ago has timed out.
		TimeSpan ts = DateTime.Now.Subtract(TimeStamp);
		if( ts.TotalSeconds >= 5 )
		{
			return true;
		}
		else
		{
			return false;
		}
	}

        public DateTime TimeStamp
        {
            get
            {
                return HeartbeatTime;
            }
        }

        public IPAddress Address
        {
            set
            {
                ip = value;
            }
            get
            {
                return ip;
            }
        }

        public string PeerName
        {
            set
            {
                // Null or empty names are rejected here, but the two-argument constructor skips
                // this check.
                if (value != null && value != string.Empty)
                {
                    name = value;
                }
                else
                {
                    throw new ArgumentNullException("PeerName");
                }
            }
            get
            {
                return name;
            }
        }
    }
}
