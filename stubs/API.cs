//
//   STAND-IN for the ELRONEX API library that CvtManager links to: logging, string helpers, the
//   name-server client and the data packet parser. Written from its callers in src/CvtManager.cs.
//
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CylaLin
{
	public class API
	{
	private static string lpLOGGERname = "API";

	public static void define_event_logger (string _lpLOGGERname)
		{
		lpLOGGERname = _lpLOGGERname;
		}

	public static void log_it (string _lpMESSAGE)      { write_log ("INFO   ", _lpMESSAGE); }
	public static void log_warning (string _lpMESSAGE) { write_log ("WARNING", _lpMESSAGE); }
	public static void log_error (string _lpMESSAGE)   { write_log ("ERROR  ", _lpMESSAGE); }

	private static void write_log (string _lpLEVEL, string _lpMESSAGE)
		{
		Console.WriteLine (DateTime.Now.ToString ("HH:mm:ss.fff") + " " + lpLOGGERname + " " + _lpLEVEL + " " + _lpMESSAGE);
		}

	public static void sleep (int _theMILLISECONDS)
		{
		Thread.Sleep (_theMILLISECONDS);
		}

	//
	//   String Helpers
	//
	public static string split_name (string _lpLINE, char _theSEPARATOR)  { return (split_part (_lpLINE, _theSEPARATOR, true)); }
	public static string split_value (string _lpLINE, char _theSEPARATOR) { return (split_part (_lpLINE, _theSEPARATOR, false)); }

	// The trimmed text before (or after) the first separator; null without a separator or when that
	// side is empty.
	private static string split_part (string _lpLINE, char _theSEPARATOR, bool _flgNAME)
		{
		int _P = _lpLINE.IndexOf (_theSEPARATOR);
		if (_P < 0) return (null);
		string lpPART = (_flgNAME ? _lpLINE.Substring (0, _P) : _lpLINE.Substring (_P + 1)).Trim ();
		if (lpPART.Length < 1) return (null);
		return (lpPART);
		}

	public static int stricmp (string _lpSTRING1, string _lpSTRING2)
		{
		return (string.Compare (_lpSTRING1, _lpSTRING2, StringComparison.OrdinalIgnoreCase));
		}

	// The leading integer, after blanks and an optional sign; 0 when there is none.
	public static int atoi (string _lpSTRING)
		{
		int _I = 0;
		int theVALUE = 0;
		string lpTEXT = _lpSTRING.TrimStart ();
		bool flgNEGATIVE = lpTEXT.StartsWith ("-");
		if (flgNEGATIVE || lpTEXT.StartsWith ("+")) _I = 1;
		for (; _I<lpTEXT.Length && lpTEXT [_I] >= '0' && lpTEXT [_I] <= '9'; _I++)
			theVALUE = theVALUE * 10 + (lpTEXT [_I] - '0');
		return (flgNEGATIVE ? -theVALUE : theVALUE);
		}

	public static string remove_char (string _lpSTRING, char _theCHAR)
		{
		return (_lpSTRING.Replace (_theCHAR.ToString (), ""));
		}

	//
	//   Name Server Client
	//
	//   Protocol (both ends: this client and stubs/NameServer): plain text lines over TCP. The client
	//   sends one request line, "TAG_NAMES" or "ELRONEX_NAMES"; the server answers with a line holding
	//   the count N, then N lines of one name each. One connection may carry several requests.
	//
	private static TcpClient    theTCPclient = null;
	private static StreamReader theTCPreader = null;
	private static StreamWriter theTCPwriter = null;
	private static List<string> lpTAGnames     = new List<string> ();
	private static List<string> lpELRONEXnames = new List<string> ();
	private static int          numLASTfetched = 0;

	public static int tcpip_client_open (string _lpHOST, int _thePORT)
		{
		tcpip_client_close ();
		try
			{
			theTCPclient = new TcpClient (_lpHOST, _thePORT);
			theTCPreader = new StreamReader (theTCPclient.GetStream ());
			theTCPwriter = new StreamWriter (theTCPclient.GetStream ());
			theTCPwriter.AutoFlush = true;
			return (0);
			}
		catch (Exception)
			{
			tcpip_client_close ();
			return (-1);
			}
		}

	public static bool tcpip_client_is_open ()
		{
		return (theTCPclient != null && theTCPclient.Connected);
		}

	public static void tcpip_client_close ()
		{
		if (theTCPclient != null) theTCPclient.Close ();
		theTCPclient = null;
		}

	public static int tcpip_client_request_tag_names ()         { return (request_name_list ("TAG_NAMES", lpTAGnames)); }
	public static int tcpip_client_request_elronex_tag_names () { return (request_name_list ("ELRONEX_NAMES", lpELRONEXnames)); }
	public static int tcpip_client_tag_list_length ()           { return (numLASTfetched); }
	public static string tcpip_client_get_tag_name (int _theINDEX)         { return (lpTAGnames [_theINDEX]); }
	public static string tcpip_client_get_elronex_tag_name (int _theINDEX) { return (lpELRONEXnames [_theINDEX]); }

	private static int request_name_list (string _lpREQUEST, List<string> _lpNAMES)
		{
		_lpNAMES.Clear ();
		numLASTfetched = 0;
		try
			{
			theTCPwriter.WriteLine (_lpREQUEST);
			int _N = atoi (theTCPreader.ReadLine ());
			for (int _I=0; _I<_N; _I++) _lpNAMES.Add (theTCPreader.ReadLine ());
			}
		catch (Exception)
			{
			_lpNAMES.Clear ();
			return (-1);
			}
		numLASTfetched = _lpNAMES.Count;
		return (0);
		}

	//
	//   Data Packet Parser
	//
	//   Layout (both ends: this parser and stubs/MulticastSource), every word 32 bits:
	//     words 0..31  the header, integers: word 0 = number of channels N; words 6, 7 and 8 = the
	//                  sequence number, the send time in seconds since 1970 and its milliseconds
	//     words 32..   N channel values, IEEE floats
	//   Words are in network byte order (big-endian) when the parse flag is set, else in host order.
	//
	private const int HEADER_WORDS = 32;
	private static int[]   lpHEADERwords   = new int [HEADER_WORDS];
	private static float[] lpCHANNELvalues = new float [0];

	public static int data_packet_parse (byte[] _lpBYTES, int _theCOUNT, bool _flgNETWORKorder)
		{
		int _I = 0;
		lpCHANNELvalues = new float [0];
		if (_theCOUNT < 4 * HEADER_WORDS) return (-1);
		for (_I=0; _I<HEADER_WORDS; _I++)
			lpHEADERwords [_I] = read_word (_lpBYTES, _I, _flgNETWORKorder);
		int _N = lpHEADERwords [0];
		if (_N < 0 || _N > _theCOUNT / 4 - HEADER_WORDS) return (-1);
		lpCHANNELvalues = new float [_N];
		for (_I=0; _I<_N; _I++)
			lpCHANNELvalues [_I] = BitConverter.ToSingle (BitConverter.GetBytes (read_word (_lpBYTES, HEADER_WORDS + _I, _flgNETWORKorder)), 0);
		return (0);
		}

	private static int read_word (byte[] _lpBYTES, int _theWORD, bool _flgNETWORKorder)
		{
		int theVALUE = BitConverter.ToInt32 (_lpBYTES, 4 * _theWORD);
		if (_flgNETWORKorder) theVALUE = IPAddress.NetworkToHostOrder (theVALUE);
		return (theVALUE);
		}

	public static int data_packet_real_time_buffer (float[] _lpBUFFER, int _maxITEMS)
		{
		int _N = Math.Min (_maxITEMS, lpCHANNELvalues.Length);
		Array.Copy (lpCHANNELvalues, _lpBUFFER, _N);
		return (_N);
		}

	public static int data_packet_real_time_header (int[] _lpBUFFER, int _theCOUNT)
		{
		int _N = Math.Min (_theCOUNT, HEADER_WORDS);
		Array.Copy (lpHEADERwords, _lpBUFFER, _N);
		return (_N);
		}

	public static int data_packet_num_chans ()
		{
		return (lpCHANNELvalues.Length);
		}
	}
}
