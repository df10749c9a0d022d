//
//   STAND-IN for the ELRONEX multicast data source: a console program that sends data packets to a
//   multicast group about ten times a second, always on interface 127.0.0.1 with TTL 0 so that they
//   stay on this machine. Usage: mono MulticastSource.exe <group> <port> <values file>
//   The values file holds one packet a line, its channel values separated by commas; the lines are
//   sent in turn, round and round. The packet layout is written at the top of the parser, in
//   stubs/API.cs: header word 6 carries the sequence number, words 7 and 8 the send time.
//
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class MulticastSource
{
	static void Main (string[] args)
		{
		string[]   lpLINES  = File.ReadAllLines (args [2]);
		IPEndPoint theGROUP = new IPEndPoint (IPAddress.Parse (args [0]), int.Parse (args [1]));
		Socket theSOCKET = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		theSOCKET.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes ());
		theSOCKET.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0);
		Console.WriteLine ("Multicast Source: sending to " + theGROUP + " from " + args [2]);
		for (int theSEQUENCE = 1; ; theSEQUENCE++)
			{
			string[] lpVALUES = lpLINES [(theSEQUENCE - 1) % lpLINES.Length].Split (',');
			long theMILLISECONDS = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();
			int[] lpWORDS = new int [32 + lpVALUES.Length];
			lpWORDS [0] = lpVALUES.Length;
			lpWORDS [6] = theSEQUENCE;
			lpWORDS [7] = (int) (theMILLISECONDS / 1000);
			lpWORDS [8] = (int) (theMILLISECONDS % 1000);
			for (int _I=0; _I<lpVALUES.Length; _I++)
				lpWORDS [32 + _I] = BitConverter.ToInt32 (BitConverter.GetBytes (float.Parse (lpVALUES [_I], CultureInfo.InvariantCulture)), 0);
			byte[] lpPACKET = new byte [4 * lpWORDS.Length];
			for (int _I=0; _I<lpWORDS.Length; _I++)
				BitConverter.GetBytes (IPAddress.HostToNetworkOrder (lpWORDS [_I])).CopyTo (lpPACKET, 4 * _I);
			theSOCKET.SendTo (lpPACKET, theGROUP);
			Thread.Sleep (100);
			}
		}
}
