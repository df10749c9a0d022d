//
//   STAND-IN for the ELRONEX CVT library, the current value table that CvtManager links to. The real
//   table lives in shared memory; this one is held in the process. Written from its callers in
//   src/CvtManager.cs. Before initialize it answers as an empty table.
//
using System;

namespace CylaLin
{
	public class CVT
	{
	private static bool     flgOPEN       = false;
	private static string[] lpTAGnames    = new string [0];
	private static float[]  lpVALUEarray  = new float [0];
	private static int[]    lpHEADERitems = new int [0];
	private static int      numTAGS       = 0;
	private static int      numVALUES     = 0;
	private static int      theBUFFERid   = 0;
	private static int      theLASTerror  = 0;

	public static int initialize (string _lpNAME, int _maxCHANNELS, int _maxHEADERitems)
		{
		lpTAGnames    = new string [_maxCHANNELS];
		lpVALUEarray  = new float [_maxCHANNELS];
		lpHEADERitems = new int [_maxHEADERitems];
		theLASTerror  = 0;
		clear ();
		flgOPEN = true;
		return (0);
		}

	public static bool is_open ()           { return (flgOPEN); }
	public static int  max_channel_count () { return (lpTAGnames.Length); }

	// Leaves no channels, no values and buffer id 0.
	public static void clear ()
		{
		numTAGS     = 0;
		numVALUES   = 0;
		theBUFFERid = 0;
		}

	public static int add_channel (int _theINDEX, string _lpTAGname, string _lpUNITS)
		{
		if (_theINDEX < 0 || _theINDEX >= lpTAGnames.Length) return (-1);
		lpTAGnames [_theINDEX] = _lpTAGname;
		if (_theINDEX >= numTAGS) numTAGS = _theINDEX + 1;
		return (0);
		}

	public static int    tag_list_length ()           { return (numTAGS); }
	public static string get_tag_name (int _theINDEX) { return (lpTAGnames [_theINDEX]); }

	public static int write_data_buffer (float[] _lpVALUES, int _theCOUNT)
		{
		numVALUES = Math.Min (_theCOUNT, lpVALUEarray.Length);
		Array.Copy (_lpVALUES, lpVALUEarray, numVALUES);
		return (0);
		}

	// Copies the stored values, at most _maxITEMS, and returns how many.
	public static int real_time_buffer (float[] _lpBUFFER, int _maxITEMS)
		{
		int _N = Math.Min (numVALUES, _maxITEMS);
		Array.Copy (lpVALUEarray, _lpBUFFER, _N);
		return (_N);
		}

	public static int set_header_item (int _theVALUE, int _theINDEX)
		{
		if (_theINDEX < 0 || _theINDEX >= lpHEADERitems.Length) return (-1);
		lpHEADERitems [_theINDEX] = _theVALUE;
		return (0);
		}

	public static void bump_buffer_id_value ()         { theBUFFERid++; }
	public static int  buffer_id ()                    { return (theBUFFERid); }
	public static void set_error_code (int _theERROR)  { theLASTerror = _theERROR; }
	public static int  get_last_error ()               { return (theLASTerror); }
	}
}
