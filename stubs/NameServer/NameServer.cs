//
//   STAND-IN for the ELRONEX Name Server: a console program that hands out the tag names over TCP on
//   localhost. Usage: mono NameServer.exe <port> <tag file>
//   The tag file holds one tag a line: its name, a comma, then its alternate (ELRONEX) name; names may
//   hold spaces. The protocol is written at the top of the client, in stubs/API.cs.
//
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

class NameServer
{
	static void Main (string[] args)
		{
		List<string> lpTAGnames     = new List<string> ();
		List<string> lpELRONEXnames = new List<string> ();
		foreach (string lpLINE in File.ReadAllLines (args [1]))
			{
			int _P = lpLINE.IndexOf (',');
			if (_P < 0) continue;
			lpTAGnames.Add (lpLINE.Substring (0, _P).Trim ());
			lpELRONEXnames.Add (lpLINE.Substring (_P + 1).Trim ());
			}
		TcpListener theLISTENER = new TcpListener (IPAddress.Loopback, int.Parse (args [0]));
		theLISTENER.Start ();
		Console.WriteLine ("Name Server: listening on localhost:" + args [0] + " with " + lpTAGnames.Count + " tags");
		while (true)
			{
			using (TcpClient theCLIENT = theLISTENER.AcceptTcpClient ())
			try
				{
				StreamReader theREADER = new StreamReader (theCLIENT.GetStream ());
				StreamWriter theWRITER = new StreamWriter (theCLIENT.GetStream ());
				string lpREQUEST;
				while ((lpREQUEST = theREADER.ReadLine ()) != null)
					{
					List<string> lpNAMES = new List<string> ();
					if (lpREQUEST == "TAG_NAMES")     lpNAMES = lpTAGnames;
					if (lpREQUEST == "ELRONEX_NAMES") lpNAMES = lpELRONEXnames;
					theWRITER.WriteLine (lpNAMES.Count);
					foreach (string lpNAME in lpNAMES) theWRITER.WriteLine (lpNAME);
					theWRITER.Flush ();
					Console.WriteLine ("Name Server: " + lpREQUEST + " -> " + lpNAMES.Count + " names");
					}
				}
			catch (IOException)
				{
				}
			}
		}
}
