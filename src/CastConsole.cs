/*
 * Declares status enums for the console and its player, plus delegate signatures for peer,
 * holding, receiving, received and player-status events.
 */
using System;
using System.Net.Sockets;

namespace CastConsole
{
	public enum ConsoleStatus
	{
		/// <summary>
		/// Setting Defualt to -1 makes Recording 0, with each following member counting up by one.
		/// </summary>
		Defualt = -1,
		Recording,
		Sending,
		Holding,
		Receiving,
		Playing
	}
	public delegate void DropPeerEventDelegate(object sender, PeerEventArgs e);
	public delegate void NewPeerEventDelegate(object sender, PeerEventArgs e);
	public delegate void OnHoldingEventDelegate(object sender, PeerEventArgs e);
	public delegate void OnReceivedEventDelegate(object sender, ReceivedEventArgs e);
	public delegate void OnReceivingEventDelegate(object sender, EventArgs e);
	public enum PlayerStatus
	{
		Standby,
		Playing,
		Stopped
	}
	public delegate void PlayerStatusChangedDelegate(object sender, PlayerStatusChangedEventArgs status);
}
