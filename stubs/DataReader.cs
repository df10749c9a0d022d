//
//   STAND-IN for the ELRONEX DataReader library: the multicast client that receives the data
//   packets. Written from its callers in src/CvtManager.cs.
//
using System;
using System.Net;
using System.Net.Sockets;

namespace CylaLin
{
	public class DataReader
	{
	private Socket theSOCKET = null;

	// Binds the port with address reuse and joins the group on the interface address; 0, else -1.
	public int open_client (int _thePORT, string _lpGROUPaddr, string _lpINTERFACEaddr)
		{
		try
			{
			theSOCKET = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			theSOCKET.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			theSOCKET.Bind (new IPEndPoint (IPAddress.Any, _thePORT));
			theSOCKET.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.AddMembership,
				new MulticastOption (IPAddress.Parse (_lpGROUPaddr), IPAddress.Parse (_lpINTERFACEaddr)));
			return (0);
			}
		catch (Exception)
			{
			if (theSOCKET != null) theSOCKET.Close ();
			theSOCKET = null;
			return (-1);
			}
		}

	public void set_time_out (int _theMILLISECONDS)
		{
		if (theSOCKET != null) theSOCKET.ReceiveTimeout = _theMILLISECONDS;
		}

	public bool client_is_open ()
		{
		return (theSOCKET != null);
		}

	// The number of bytes received, -1 on timeout or error.
	public int receive_byte_array (byte[] _lpBUFFER)
		{
		try
			{
			return (theSOCKET.Receive (_lpBUFFER));
			}
		catch (Exception)
			{
			return (-1);
			}
		}
	}
}
