/*
 * Runs a Windows Forms application that fills the CVT from multicast data packets and shows each
 * tag's value in a list. The constructor reads settings from an INI file, builds the form and
 * starts three timers: a 250 ms watchdog that turns tick counts into periodic flags, a 400 ms
 * update timer that copies CVT values into the list and reports status, and a 50 ms cycle timer
 * that drives a state machine. The state machine creates the CVT and the multicast client, waits
 * for a steady stream, fetches tag names over TCP from a name server, then keeps writing packets
 * into the CVT, recycling it after repeated read failures. All shared state lives in static fields
 * that the timer handlers read and write. Windows Forms timers raise Tick on the UI thread, so the
 * handlers never run at the same time.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CylaLin
{
	/// <summary>
	/// Single form that owns all state; its static fields are the shared store between the
	/// constructor, the three Tick handlers and the do_ steps.
	/// </summary>
	public class CvtManager : System.Windows.Forms.Form
      {
        /// <summary>
        /// One row of the tag table: the tag name with spaces removed, the value last copied from
        /// the CVT, a status string shown in the Quality column, and the tag's index. do_set_cvt
        /// creates one per CVT tag, and UPDATE_Tick overwrites theREAL4value by index.
        /// </summary>
        public class ITEM_DEF
		{
		public string   lpTAGname;
		public string   lpSTATUSvalue;
		public float    theREAL4value;
		public int      theSTREAMindex;
    
     /// <summary>
     /// Status starts as "ok"; do_set_cvt passes 0 as the starting value.
     /// </summary>
     public ITEM_DEF (string _lpTAGname, int _theSTREAMindex, float _theREAL4value)
        {
		lpSTATUSvalue  = "ok";
          lpTAGname      = _lpTAGname;
		theSTREAMindex = _theSTREAMindex;
		theREAL4value  = _theREAL4value;
        }
public void set_value (float _theREAL4value)
        {
		theREAL4value  = _theREAL4value;
        }
public void set_status (string _lpSTATUSvalue)
        {
		lpSTATUSvalue  = _lpSTATUSvalue;
        }
	}
		//
		//   Main Data Structure for this Application
		//
		private static bool useNETWORKorder = true;

		/// <summary>
		/// Defaults for the name server and the multicast group; assign_startup_values may replace
		/// the ports, host and interface address before any of them are used.
		/// </summary>
		private static int tcpipSERVERport  = 50555;
	  	private static int mcastSERVERport  = 13130;
	  	private static string tcpipSERVERhost = "localhost";
	  	private static string mcastSERVERaddr = "234.55.66.77";
	  	private static string mcastIFaddr     = "127.0.0.1"; 
	  	/// <summary>
	  	/// Cleared by the watchdog after a sustained shutdown request or by the EXIT_CYCLIC_LOOP
	  	/// state; once false, WATCHDOG_Tick stops counting because its body sits inside while
	  	/// (run_flag).
	  	/// </summary>
	  	private static bool   run_flag    = true;
	  	/// <summary>
	  	/// When true, CYCLE_Tick forces the state to SHUTDOWN on its next tick unless
	  	/// EXIT_CYCLIC_LOOP has already been reached.
	  	/// </summary>
	  	private static bool   shutdown    = false;
	  	/// <summary>
	  	/// Options the INI file can switch on with yes, true or on; any other value turns them off.
	  	/// </summary>
	  	private static bool   log_debug   = true;
	  	private static bool   white_board = true;
	  	private static bool   console     = true;
		/// <summary>
		/// Set by CYCLE_Tick when the state differs from the one seen on the previous tick, so each
		/// state logs its STATE CHANGE line once; every case clears it again.
		/// </summary>
		private static bool   flgSTATEchange = false;
		/// <summary>
		/// Once true, do_initialize skips creating the CVT.
		/// </summary>
		private static bool   flgCVTcreated  = false;
		/// <summary>
		/// Chooses which name list do_set_cvt requests; set from the use_elronex_names key.
		/// </summary>
		private static bool   useTSILnames   = false;
		/// <summary>
		/// True once the multicast client is open; do_read_input_stream returns -1 without reading
		/// while it is false, and do_initialize does not reopen the client once it is true.
		/// </summary>
		private static bool   mcastAPIok     = false;
		private static bool   tcpipAPIok     = false;
		/// <summary>
		/// do_initialize attempts STDOUT.create only while this is false, and sets it only after a
		/// zero result.
		/// </summary>
		private static bool   flgSTDOUTok    = false;
		/// <summary>
		/// Raised by the watchdog every 3 seconds and consumed by UPDATE_Tick, which rewrites the
		/// status box once per raise.
		/// </summary>
		private static bool   flgUPDATEstats = false;
		/// <summary>
		/// The config box is filled at the first 3-second mark, then this is cleared so it is
		/// filled only once.
		/// </summary>
		private static bool   flgDISPLAYconfig = true;
		/// <summary>
		/// Read once in the constructor, after the INI file is parsed, to choose a minimized or
		/// normal window.
		/// </summary>
		private static bool   flgMINIMIZEapp     = false;
		private static bool   flgVISUALupdate = false;
		/// <summary>
		/// Periodic flags raised by the watchdog; the counters below count 250 ms ticks toward each
		/// period.
		/// </summary>
		private static bool   flgONEsecond    = false;
		private static bool   flgTHREEsecond  = false;
		private static bool   flgFIVEsecond   = false;
		private static bool   flgTENsecond    = false;
		private static bool   flgTHIRTYsecond = false;
		private static bool   flgONEminute    = false;
		/// <summary>
		/// While set, theSHUTDOWNcntr grows by one per watchdog tick; any tick with it clear resets
		/// the count.
		/// </summary>
		private static bool   flgSHUTdown     = false;
		private static bool   flgSTOPdata     = false;
		private static bool   flgWARNstopDATA = true;
		private static int    cntrVISUALupdate  = 0;
		private static int    cntrONEsecond     = 0;
		private static int    cntrTHREEsecond   = 0;
		private static int    cntrFIVEsecond    = 0;
		private static int    cntrTENsecond     = 0;
		private static int    cntrTHIRTYsecond  = 0;
		private static int    cntrONEminute     = 0;
		private static int    theSHUTDOWNcntr     = 0;
		/// <summary>
		/// Current state of the CYCLE_Tick machine; starting at INITIALIZE means the first cycle
		/// tick creates the CVT and joins the multicast group. theOLDstate starts at -1, which
		/// matches no state, so that first tick counts as a change.
		/// </summary>
		private static int    theSTATEvariable    = STATE_INITIALIZE;
		private static int    theOLDstate         = - 1;
		/// <summary>
		/// Counts cycle ticks spent in IDLE; the warning fires on the first one, and the count
		/// wraps to 0 past 2000.
		/// </summary>
		private static int    theIDLEcntr         = 0;
		/// <summary>
		/// Consecutive failed reads in READ_INPUT_STREAM; four in a row send the machine to
		/// RECYCLE_CVT.
		/// </summary>
		private static int    badSTREAMcntr       = 0;
		/// <summary>
		/// Consecutive successful checks in CHECK_INPUT_STREAM; four in a row move on to SET_CVT.
		/// </summary>
		private static int    goodSTREAMcntr      = 0;
		/// <summary>
		/// Attempt counters passed to the check and read steps. The this* pair wrap at 200 and
		/// 10000; inputCHECKcntr resets after each good read and inputREADcntr when SET_CVT
		/// finishes.
		/// </summary>
		private static int    inputCHECKcntr      = 0;
		private static int    inputREADcntr       = 0;
		private static int    thisCHECKcntr       = 0;
		private static int    thisREADcntr        = 0;
		/// <summary>
		/// Tag count returned by the name server in do_set_cvt; UPDATE_Tick skips its copy while
		/// this is below 1.
		/// </summary>
		private static int    numDEFINEDtags      = 0;
		/// <summary>
		/// Last error and buffer id read from the CVT by UPDATE_Tick; oldBUFFERid holds the id seen
		/// at the previous 3-second status check, so a different id means packets arrived in
		/// between.
		/// </summary>
		private static int    theLASTerror        = 0;
		private static int    theBUFFERid         = 0;
		private static int    oldBUFFERid         = 0;
		/// <summary>
		/// Count of values CVT.real_time_buffer returned on the last update, and the capacity
		/// passed to it; lpDATAbuffer has one slot beyond that capacity.
		/// </summary>
		private static int    numARRAYitems       = 0;
		private static int    maxARRAYitems       = 16000;
		//
		//  Configuration Parameter Input: Default Applications File
		//
		private static string lpINIfile  = "C:\\ELRONEX\\Default\\Services\\Bin\\CVT_Multicast_Manager.ini";
		/// <summary>
		/// Multicast receiver opened by do_initialize and read by both stream steps.
		/// </summary>
		private static DataReader   theDATAreader; 
		/// <summary>
		/// Tag rows indexed like the CVT tags and the list view rows; entries stay null until
		/// do_set_cvt fills them up to the CVT tag count.
		/// </summary>
		private static ITEM_DEF[]   theTAGtable;
		/// <summary>
		/// Receive buffer for one multicast packet, reused by every read.
		/// </summary>
		private static byte[]       lpDATAarray;
		/// <summary>
		/// Packet header words; indexes 6 to 8 are forwarded to the CVT header.
		/// </summary>
		private static int[]        lpINT32array;
		private static float[]      lpREAL4array;
		private static float[]      lpDATAbuffer;
		
		private Label lblSTATUSarea;
		private Label lblCONFIGarea;
		private TextBox tbxCONFIGarea;
		private TextBox tbxSTATUSarea;
		private Label lblREFRESHarea;
		private ColumnHeader colHEADERitem;
		private ColumnHeader colHEADERvalue;
		private ColumnHeader colHEADERquality;
		private ListView lvREFRESHlist;

		 const int STATE_IDLE        = 0;
		 const int STATE_RESTART     = 1; // not used
		 const int STATE_INITIALIZE  = 2;
		 const int STATE_SHUTDOWN    = 3;
		 const int STATE_GO_QUIET    = 4; // not used
		 const int STATE_EXIT_CYCLIC_LOOP = 5;
		 const int STATE_SET_CVT          = 6;
		 const int STATE_CHECK_INPUT_STREAM = 7;
		 const int STATE_READ_INPUT_STREAM  = 8;
		 const int STATE_RECYCLE_CVT        = 9;
		 /// <summary>
		 /// Channel capacity given to CVT.initialize and the limit on values taken from a parsed
		 /// packet; HEADER_ITEMS sizes the CVT header and lpINT32array.
		 /// </summary>
		 const int MAX_CHANNELS            = 8192;
		 const int HEADER_ITEMS            = 128;
			    
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Application.Run keeps the message loop alive; all later work happens in the Tick
			// handlers on this thread.
			Application.Run (new CvtManager());
		}

		/// <summary>
		/// Started in the constructor and stopped in Dispose.
		/// </summary>
		private System.Windows.Forms.Timer theWATCHDOGtimer = null;
		private System.Windows.Forms.Timer theUPDATEtimer = null;
		private System.Windows.Forms.Timer theCYCLEtimer = null;
	
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Main Control Center User Interface
		/// </summary>
		///
      public CvtManager()
        {
		// The event logger name is registered first so every later line, including the INI parsing
		// messages, goes through it.
		string log_msg = "Message From CvtManager";
		string lpEVENTlogger = "CVT Manager     ";
		API.define_event_logger (lpEVENTlogger);
		API.log_it (log_msg);

		API.sleep  (0);

                    //
                    //   Create Objects
			//
		theWATCHDOGtimer = new System.Windows.Forms.Timer ();
		theUPDATEtimer   = new System.Windows.Forms.Timer ();
		theCYCLEtimer    = new System.Windows.Forms.Timer ();
		theDATAreader    = new DataReader ();
		// Buffers are allocated before the INI file is read and before any timer starts, so the
		// Tick handlers always find the arrays in place.
		lpDATAarray    = new byte  [66000];
                lpINT32array   = new int   [HEADER_ITEMS];
                lpREAL4array   = new float [16001];
                lpDATAbuffer   = new float [16001];
                theTAGtable    = new ITEM_DEF [16001];

		if (white_board)
		  {
		  }
		
                    //
                    //   Determine ELRONEX CVT Options
			//
		API.sleep (0);

		// Runs once: the break at the end leaves the loop after a single pass.
		while (run_flag)
		  {
              try {
                  log_msg = "Reading Startup <ini> File; " + lpINIfile;
                  API.log_it (log_msg);
                  // Any exception while opening or reading the file, such as a missing file, is
                  // caught below and the built-in defaults stay in force.
                  using (System.IO.StreamReader theFILEreader = new System.IO.StreamReader (lpINIfile)) {
                      string theLOGICALname = " ";
                      string theSTRINGvalue = " ";
                      while (theFILEreader.Peek () != -1) {
                          string theSTRINGentry = theFILEreader.ReadLine ();
                          if (theSTRINGentry.StartsWith ("#")) continue;                             //   This Line is a Comment Line

                          // A null name or value means the line holds no setting, and the inner
                          // loop below skips it.
                          theLOGICALname = API.split_name (theSTRINGentry, '=');          //   Split Line into 'theLOGICALname'
                          theSTRINGvalue = API.split_value (theSTRINGentry, '=');           //   Split Line into 'theSTRINGvalue'
                          // This inner loop runs at most once; it acts as an if that needs both a
                          // name and a value.
                          while (theLOGICALname != null) {
                              if (theSTRINGvalue == null) break;
						if (console)
						  {
						  API.log_it (theLOGICALname);
						  API.log_it (theSTRINGvalue);
						  }

						// Unknown names fall through assign_startup_values without effect, and its
						// result is not used here.
						assign_startup_values (theLOGICALname, theSTRINGvalue);

						break;
						}
					}
			}
           
           
              }
              catch (Exception e) {
                  log_msg = e.ToString();
                  log_msg = "ERROR -- Unable to Parse Startup; " + lpINIfile;
                  API.log_warning (log_msg);
              }
              // The communication settings, parsed or default, are logged whether or not the file
              // was read.
              do_report_comm_parameters ();
              break;
          }

        //
		//   Visual Studio Gunk
		//
                //   Required for Windows Form Designer Support
			//
		InitializeComponent ();        // Follows Forms Definition
		// The controls exist only after InitializeComponent, so the timers that write to them are
		// started below; flgMINIMIZEapp has already been set from the INI file.
		ShowInTaskbar  = true;
		if (flgMINIMIZEapp) WindowState   = FormWindowState.Minimized;
		else                WindowState   = FormWindowState.Normal;
		//
                //   Intialize Variables
			//
		cntrVISUALupdate  = 0;
		cntrONEsecond     = 0;
		cntrTHREEsecond   = 0;
		cntrFIVEsecond    = 0;
		cntrTENsecond     = 0;
		cntrTHIRTYsecond  = 0;
		cntrONEminute     = 0;
		flgWARNstopDATA   = true;
		flgVISUALupdate   = false;
		flgONEsecond      = false;
		flgTHREEsecond    = false;
		flgFIVEsecond     = false;
		flgTENsecond      = false;
		flgTHIRTYsecond   = false;
		flgONEminute      = false;
		theSHUTDOWNcntr   = 0;
                    //
                    //   Start WATCHDOG Timer as 'WHILE-TRUE' Screen Refresh
                    //
		theWATCHDOGtimer.Interval = (250);  // Milliseconds
		// Each 250 ms watchdog tick advances the period counters.
		theWATCHDOGtimer.Tick    += new System.EventHandler (this.WATCHDOG_Tick);
		theWATCHDOGtimer.Start    ();
                    //
                    //   Start UPDATE Timer as 'WHILE-TRUE' Screen Refresh
                    //
		theUPDATEtimer.Interval = (400);  // Milliseconds
		// Every 400 ms the list view values are refreshed, and after each 3-second flag the status
		// box too.
		theUPDATEtimer.Tick    += new System.EventHandler (this.UPDATE_Tick);
		theUPDATEtimer.Start    ();


		// The state machine variables are reset before the cycle timer starts, so its first tick
		// enters INITIALIZE as a state change.
		theSTATEvariable = STATE_INITIALIZE;
		theOLDstate = -1;
		theIDLEcntr = 0;
		badSTREAMcntr = 0;
		goodSTREAMcntr = 0;
		inputCHECKcntr = 0;
		thisCHECKcntr  = 0;
		inputREADcntr = 0;
		thisREADcntr  = 0;
		flgSTATEchange = false;

		theCYCLEtimer.Interval = (250);  // Milliseconds
		// The second assignment wins: the cycle timer ticks every 50 ms.
		theCYCLEtimer.Interval = (50);  // Milliseconds
		theCYCLEtimer.Tick    += new System.EventHandler (this.CYCLE_Tick);
		theCYCLEtimer.Start    ();
		
		}



		/// <summary>
		/// Converts 250 ms ticks into period flags: 4 ticks make 1 s, 12 make 3 s, 20 make 5 s, 40
		/// make 10 s, 120 make 30 s and 240 make 60 s. The while (run_flag) wrapper runs once per
		/// tick, and not at all once run_flag is false.
		/// </summary>
		void WATCHDOG_Tick (Object sender, EventArgs e)
		  {
		string log_msg = "Message From Watchdog";
		string lpSTATUSmessagetext = "Message From Watchdog";

		while (run_flag)
		  {
		  //
		  //   Increment Counters
		  //
		  if (flgSHUTdown) theSHUTDOWNcntr++;
		  else            theSHUTDOWNcntr = 0;
		  // With flgSHUTdown held, the second tick (about 500 ms) sets flgSTOPdata and the sixth
		  // (about 1.5 s) clears run_flag.
		  if (theSHUTDOWNcntr > 1)
		    {
		    flgSTOPdata = true;
		    if (log_debug && flgWARNstopDATA)
		      {
		      // Clearing flgWARNstopDATA makes the "stop data" warning appear only once per run.
		      flgWARNstopDATA = false;
		      log_msg = "  DEBUG -- The 'STOP DATA' flag has been asserted";
		      API.log_warning (log_msg);
		      }
		    }
		  if (theSHUTDOWNcntr > 5) 
		    {
		    run_flag = false;
		    }

		cntrVISUALupdate++;
		cntrONEsecond++;
		cntrTHREEsecond++;
		cntrFIVEsecond++;
		cntrTENsecond++;
		cntrTHIRTYsecond++;
		cntrONEminute++;
		//
		if (cntrVISUALupdate  > 0)
		  {
		  // cntrVISUALupdate is at least 1 after the increment, so this flag is raised on every
		  // tick.
		  flgVISUALupdate = true;
		  cntrVISUALupdate = 0;
		  }
		//
		if (cntrONEsecond     >= 4)
		  {
		  flgONEsecond = true;
		  cntrONEsecond = 0;
		  }
		//
		if (cntrTHREEsecond      >= 12)
		  {
		  flgTHREEsecond = true;
		  cntrTHREEsecond = 0;
		  // The config text is built once, after the controls exist and the INI values are
		  // settled.
		  if (flgDISPLAYconfig)
                       {
			flgDISPLAYconfig = false;
			lpSTATUSmessagetext  = "TCPIP Server Host = " + tcpipSERVERhost + "\r\n";
			tbxCONFIGarea.Text    = lpSTATUSmessagetext;
			//
			//
			lpSTATUSmessagetext  = "TCPIP Server Port = " + tcpipSERVERport.ToString() + "\r\n";
			tbxCONFIGarea.Text  += lpSTATUSmessagetext;
			lpSTATUSmessagetext  = "\r\n";
                        tbxCONFIGarea.Text  += lpSTATUSmessagetext;

                        lpSTATUSmessagetext  = "Multicast Interface = " + mcastIFaddr + "\r\n";
                        tbxCONFIGarea.Text  += lpSTATUSmessagetext;
                        lpSTATUSmessagetext  = "Multicast Address   = " + mcastSERVERaddr + "\r\n";
                        tbxCONFIGarea.Text  += lpSTATUSmessagetext;

			lpSTATUSmessagetext  = "Multicast Port            = " + mcastSERVERport.ToString();
			tbxCONFIGarea.Text  += lpSTATUSmessagetext;
			}
		  // Tells UPDATE_Tick to rewrite the status box on its next run.
		  flgUPDATEstats = true;
		  }
		//
		if (cntrFIVEsecond      >= 20)
		  {
		  flgFIVEsecond = true;
		  cntrFIVEsecond = 0;
		  }
		//
		if (cntrTENsecond      >= 40)
		  {
		  flgTENsecond = true;
		  cntrTENsecond = 0;
		  }
		//
		if (cntrTHIRTYsecond      >= 120)
		  {
		  flgTHIRTYsecond = true;
		  cntrTHIRTYsecond = 0;
		  }
		//
		if (cntrONEminute      >= 240)
		  {
		  flgONEminute = true;
		  cntrONEminute = 0;
		  }
		break;
		}
		}



		/// <summary>
		/// Every 400 ms, copies the current CVT values into the tag table and the list, then
		/// reports whether packets arrived when the watchdog has raised flgUPDATEstats. The first
		/// while block runs at most once and only while the CVT reports error 0; each break leaves
		/// it early when no tags are defined, the CVT has no tags, or no values come back.
		/// </summary>
		void UPDATE_Tick (Object sender, EventArgs e)
		  {
		int status = 0;
		int _I = 0;
		string lpSTATUSmessagetext = "Message From Event Timer";

		theLASTerror = CVT.get_last_error ();
		theBUFFERid  = CVT.buffer_id ();
		// A zero buffer id resets the remembered id, so the next status check compares against
		// zero.
		if (theBUFFERid == 0) oldBUFFERid = 0;

		while (theLASTerror == 0)
		  {
		  int theNUMBERofTags = CVT.tag_list_length ();
		  if (numDEFINEDtags < 1) break;
		  if (theNUMBERofTags < 1) break;

		  // Fills lpDATAbuffer with up to maxARRAYitems values; the loop below copies by index and
		  // relies on CVT tag i being theTAGtable[i], as do_set_cvt builds it.
		  numARRAYitems  = CVT.real_time_buffer (lpDATAbuffer, maxARRAYitems);
		  if (numARRAYitems < 1) break;
		  for (_I=0; _I<theNUMBERofTags; _I++)
			theTAGtable[_I].theREAL4value = lpDATAbuffer [_I];

		// Each row keeps its first subitem, the tag name; trimming down to that one before adding
		// value and status keeps every row at three columns.
		for (_I=0; _I<lvREFRESHlist.Items.Count; _I++)
		  {
		  while (lvREFRESHlist.Items[_I].SubItems.Count > 1)
		    lvREFRESHlist.Items[_I].SubItems.RemoveAt (1);
		  lvREFRESHlist.Items[_I].SubItems.Add (theTAGtable[_I].theREAL4value.ToString());
		  lvREFRESHlist.Items[_I].SubItems.Add (theTAGtable[_I].lpSTATUSvalue);
		  }
		break;
		}

		if (flgUPDATEstats)
		  {
		  flgUPDATEstats = false;
			// do_read_input_stream bumps the buffer id for every packet, so an id that differs
			// from the one seen 3 seconds earlier means data is flowing.
			if (theBUFFERid != oldBUFFERid)
				{
				lpSTATUSmessagetext = "Receiving Data Packets From Multicast Server";
				oldBUFFERid = theBUFFERid;
				}
			else
				lpSTATUSmessagetext = "Data Packets From Multicast Server NOT Available";
		tbxSTATUSarea.Text = lpSTATUSmessagetext + "\r\n";

		// Buffer id and last error are read from the CVT again for display, not taken from the
		// start of the tick.
		status = CVT.buffer_id ();
		lpSTATUSmessagetext  = "Buffer ID = " + status.ToString();
                tbxSTATUSarea.Text  += lpSTATUSmessagetext + "\r\n";

		status = CVT.get_last_error ();
		lpSTATUSmessagetext  = "Last Error = " + status.ToString();
                tbxSTATUSarea.Text  += lpSTATUSmessagetext;
		}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
		// Stops all three timers before the base form is disposed, so no Tick handler touches
		// controls that are being torn down.
		string log_msg = "DISPOSE -- Clean Up Resources";
		API.log_it (log_msg);
		while (true)
		  {
		  //
		  //   Stop Timers
		  //
                theWATCHDOGtimer.Stop ();
                theUPDATEtimer.Stop   ();
		  theCYCLEtimer.Stop    ();
		  break;
		  }
		while (true)
		  {
		  if (flgVISUALupdate) {}
		  if (flgONEsecond)    {}
		  if (flgTHREEsecond)  {}
		  if (flgFIVEsecond)   {}
		  if (flgTENsecond)    {}
		  if (flgTHIRTYsecond) {}
		  if (flgONEminute)    {}
		  if (flgSTOPdata)     {}
		  break;
		  }
		//
		//   Windows Gunk
		//
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
		}


			#region Windows Form Designer generated code
	      /// <summary>
	      /// Builds three labelled areas: a read-only config box, a read-only status box and a
	      /// details list whose ItemId, Value and Quality columns hold the three strings that
	      /// do_set_cvt and UPDATE_Tick put in each row.
	      /// </summary>
	      void InitializeComponent ()
			{
            lblSTATUSarea = new System.Windows.Forms.Label();
            tbxSTATUSarea = new System.Windows.Forms.TextBox();
            lvREFRESHlist = new System.Windows.Forms.ListView();
            colHEADERitem = new System.Windows.Forms.ColumnHeader();
            colHEADERvalue = new System.Windows.Forms.ColumnHeader();
            colHEADERquality = new System.Windows.Forms.ColumnHeader();
            lblREFRESHarea = new System.Windows.Forms.Label();
            lblCONFIGarea = new System.Windows.Forms.Label();
            tbxCONFIGarea = new System.Windows.Forms.TextBox();
            SuspendLayout();
            // 
            // lblCONFIGarea
            // 
            lblCONFIGarea.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblCONFIGarea.Location = new System.Drawing.Point(40, 16);
            lblCONFIGarea.Name = "lblCONFIGarea";
            lblCONFIGarea.Size = new System.Drawing.Size(204, 16);
            lblCONFIGarea.TabIndex = 3;
            lblCONFIGarea.Text = "Communications Configuration";
            // 
            // tbxCONFIGarea
            // 
            tbxCONFIGarea.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tbxCONFIGarea.Location = new System.Drawing.Point(40, 32);
            tbxCONFIGarea.Multiline = true;
            tbxCONFIGarea.Name = "tbxCONFIGarea";
            tbxCONFIGarea.ReadOnly = true;
            tbxCONFIGarea.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            tbxCONFIGarea.Size = new System.Drawing.Size(328, 80);
            tbxCONFIGarea.TabIndex = 4;
            tbxCONFIGarea.Text = "";
            // 
            // lblSTATUSarea
            // 
            lblSTATUSarea.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblSTATUSarea.Location = new System.Drawing.Point(40, 122);
            lblSTATUSarea.Name = "lblSTATUSarea";
            lblSTATUSarea.Size = new System.Drawing.Size(104, 16);
            lblSTATUSarea.TabIndex = 3;
            lblSTATUSarea.Text = "CVT-Update Status";
            // 
            // tbxSTATUSarea
            // 
            tbxSTATUSarea.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tbxSTATUSarea.Location = new System.Drawing.Point(40, 138);
            tbxSTATUSarea.Multiline = true;
            tbxSTATUSarea.Name = "tbxSTATUSarea";
            tbxSTATUSarea.ReadOnly = true;
            tbxSTATUSarea.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            tbxSTATUSarea.Size = new System.Drawing.Size(328, 48);
            tbxSTATUSarea.TabIndex = 4;
            tbxSTATUSarea.Text = "";
            // 
            // lvREFRESHlist
            // 
            lvREFRESHlist.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            colHEADERitem,
            colHEADERvalue,
            colHEADERquality});
            lvREFRESHlist.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lvREFRESHlist.FullRowSelect = true;
            lvREFRESHlist.GridLines = true;
            lvREFRESHlist.Location = new System.Drawing.Point(40, 212);
            lvREFRESHlist.Name = "lvREFRESHlist";
            lvREFRESHlist.Size = new System.Drawing.Size(335, 232);
            lvREFRESHlist.TabIndex = 9;
            lvREFRESHlist.View = System.Windows.Forms.View.Details;
            // 
            // colHEADERitem
            // 
            colHEADERitem.Text = "ItemId";
            colHEADERitem.Width = 150;
            // 
            // colHEADERvalue
            // 
            colHEADERvalue.Text = "Value";
            colHEADERvalue.Width = 100;
            // 
            // colHEADERquality
            // 
            colHEADERquality.Text = "Quality";
            colHEADERquality.Width = 64;
            // 
            // lblREFRESHarea
            // 
            lblREFRESHarea.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblREFRESHarea.Location = new System.Drawing.Point(40, 196);
            lblREFRESHarea.Name = "lblREFRESHarea";
            lblREFRESHarea.Size = new System.Drawing.Size(256, 16);
            lblREFRESHarea.TabIndex = 11;
            lblREFRESHarea.Text = "Multicast Data Packet with asynchronous Refresh";
            // 
            // CvtManager
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(412, 458);
            Controls.Add(lblREFRESHarea);
            Controls.Add(lvREFRESHlist);
            Controls.Add(lblCONFIGarea);
            Controls.Add(tbxCONFIGarea);
            Controls.Add(tbxSTATUSarea);
            Controls.Add(lblSTATUSarea);
            Name = "SampleClient";
            Text = "TSILx .Net CVT-Multicast Manager";
            ResumeLayout(false);

			}
			#endregion


		/// <summary>
		/// Advances the state machine one step every 50 ms. The usual path is INITIALIZE,
		/// CHECK_INPUT_STREAM, SET_CVT, then READ_INPUT_STREAM, where it stays while reads succeed;
		/// four failed reads lead to RECYCLE_CVT and back to CHECK. A failed initialize, or the
		/// shutdown flag, leads to SHUTDOWN and then EXIT_CYCLIC_LOOP, which clears run_flag. Each
		/// case performs one step and clears flgSTATEchange, so its log line appears only on entry.
		/// </summary>
		void CYCLE_Tick (Object sender, EventArgs e)
		  {
		int status = 0;
		bool _loopFLAG = true;
		string lpSTATUSmessagetext = "Message From CYCLE Timer";

		while (_loopFLAG)
		  {
		  // The shutdown request is applied before the change check, so entering SHUTDOWN is
		  // logged on this same tick.
		  if (shutdown)
			{
			if (theSTATEvariable != STATE_EXIT_CYCLIC_LOOP)
			  {
			  theSTATEvariable = STATE_SHUTDOWN;
			  API.sleep (0);
			  }
			}
		  // A state set on the previous tick is detected here, and theIDLEcntr restarts for each
		  // new state.
		  if (theOLDstate != theSTATEvariable)
			{
			theOLDstate = theSTATEvariable;
			flgSTATEchange    = true;
			theIDLEcntr = 0;
			}
		  API.sleep (0);
		  switch (theSTATEvariable)
			{
			//
			//   Wait for Client/Server Control

			case STATE_IDLE:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- IDLE";
				API.log_it (lpSTATUSmessagetext);
				}
			  API.sleep (0);
			  theIDLEcntr++;
			  // Only the first IDLE tick warns; because the count wraps past 2000, the warning
			  // repeats every 2001 ticks of 50 ms, roughly 100 s.
			  if (theIDLEcntr == 1)
				{
			      lpSTATUSmessagetext = "WARNING -- CVT Manager is in 'IDLE' State";
			      API.log_warning (lpSTATUSmessagetext);
				}
			  if (theIDLEcntr > 2000) theIDLEcntr = 0;
			  flgSTATEchange = false;
			  break;

			case STATE_INITIALIZE:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- INITIALIZE";
				API.log_it (lpSTATUSmessagetext);
				}
			  status = do_initialize ();
			  // Any nonzero result from do_initialize ends the run through SHUTDOWN; this state is
			  // not entered again.
			  if (status != 0) theSTATEvariable = STATE_SHUTDOWN;
			  else             theSTATEvariable = STATE_CHECK_INPUT_STREAM;
			  API.sleep (0);
			  flgSTATEchange = false;
			  break;

			case STATE_SHUTDOWN:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- SHUTDOWN";
				API.log_it (lpSTATUSmessagetext);
				}
			  status = do_shutdown ();
			  API.sleep (0);
			  // SHUTDOWN lasts one tick whatever do_shutdown returns.
			  theSTATEvariable = STATE_EXIT_CYCLIC_LOOP;
			  flgSTATEchange = false;
			  break;

			case STATE_EXIT_CYCLIC_LOOP:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- EXIT CYCLIC LOOP";
				API.log_it (lpSTATUSmessagetext);
				}
			  API.sleep (0);
			  // The machine stays in this state, and each later tick clears run_flag again, which
			  // also stops the watchdog's counting.
			  run_flag = false;
			  flgSTATEchange = false;
			  break;

			case STATE_CHECK_INPUT_STREAM:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- CHECK INPUT STREAM";
				API.log_it (lpSTATUSmessagetext);
				}
			  inputCHECKcntr++;
			  thisCHECKcntr++;
			  // Each check uses one receive, and a failure zeroes goodSTREAMcntr, so the four
			  // successes must be consecutive. Example: ok, ok, fail, ok, ok, ok, ok moves to
			  // SET_CVT on the last ok.
			  status = do_check_input_stream (thisCHECKcntr, inputCHECKcntr);
			  if (status != 0)
			  {
			  goodSTREAMcntr = 0;
			  }
			  if (status == 0)
				{
				goodSTREAMcntr++;
				if (goodSTREAMcntr > 3)
				  {
				  goodSTREAMcntr = 0;
				  theSTATEvariable = STATE_SET_CVT;
				  }
				}
			  API.sleep (0);
			  if (thisCHECKcntr > 200) thisCHECKcntr = 0;
			  // Clearing the read-failure count here means READ_INPUT_STREAM starts from zero
			  // failures.
			  badSTREAMcntr = 0;
			  flgSTATEchange = false;
			  break;

			case STATE_SET_CVT:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- SET_CVT";
				API.log_it (lpSTATUSmessagetext);
				}
			  // The result of do_set_cvt is not checked: READ_INPUT_STREAM follows even when the
			  // tag list could not be fetched.
			  status = do_set_cvt ();
			  API.sleep (0);
			  theSTATEvariable = STATE_READ_INPUT_STREAM;
			  inputREADcntr = 0;
			  thisREADcntr  = 0;
			  flgSTATEchange = false;
			  break;

			case STATE_READ_INPUT_STREAM:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- READ_INPUT_STREAM";
				API.log_it (lpSTATUSmessagetext);
				}
			  inputREADcntr++;
			  thisREADcntr++;
			  // A good read resets the check counters and sets the CVT error code to 0; four
			  // failed reads in a row set it to -54 and move to RECYCLE_CVT. UPDATE_Tick copies
			  // values only while the CVT error is 0.
			  status = do_read_input_stream (thisREADcntr, inputREADcntr);
			  if (status == 0)
				{
				badSTREAMcntr = 0;
				inputCHECKcntr = 0;
				thisCHECKcntr  = 0;
				CVT.set_error_code (0);
				}
			  if (status  != 0)
				{
				badSTREAMcntr++;
				if (badSTREAMcntr > 3)
				  {
				  badSTREAMcntr = 0;
				  theSTATEvariable = STATE_RECYCLE_CVT;
				CVT.set_error_code (-54);
				  }
				}
			  API.sleep (0);
			  if (thisREADcntr > 10000) thisREADcntr = 0;
			  // Clearing goodSTREAMcntr makes the next CHECK_INPUT_STREAM visit need four fresh
			  // successes.
			  goodSTREAMcntr = 0;
			  flgSTATEchange = false;
			  break;

			case STATE_RECYCLE_CVT:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- RECYCLE CVT";
				API.log_it (lpSTATUSmessagetext);
				}
			  // Empties the list and the CVT, then goes back to checking the stream; SET_CVT
			  // rebuilds both once four checks succeed.
			  lvREFRESHlist.Items.Clear ();
			  lvREFRESHlist.Update ();
			  lvREFRESHlist.Refresh ();
			  CVT.clear ();
			  API.sleep (20);
			  theSTATEvariable = STATE_CHECK_INPUT_STREAM;
			  flgSTATEchange = false;
			  break;

			case STATE_GO_QUIET:
			  if (flgSTATEchange)
				{
				lpSTATUSmessagetext = "STATE CHANGE -- GO QUIET";
				API.log_it (lpSTATUSmessagetext);
				}
			  CVT.clear ();
			  API.sleep (20);
			  theSTATEvariable = STATE_IDLE;
			  flgSTATEchange = false;
			  break;

			// Unknown state values only clear the change flag, so the machine stays where it is.
			default:
			  flgSTATEchange = false;
			  break;
			}
		  break;
		  }
		return;
		}


	/// <summary>
	/// Logs a debug line and returns 0; loopFLAG is never cleared here, so -1 cannot be returned.
	/// </summary>
	public int do_shutdown ()
        {
	string lpSTATUSmessagetext = "Default Log Message";
	bool loopFLAG = true;

	while (loopFLAG)
		{
		API.sleep (0);
		if (log_debug)
			{
			lpSTATUSmessagetext  = "  DEBUG -- Running 'do_shutdown ()'";
			API.log_it (lpSTATUSmessagetext);
			}
		break;
		}
	while (loopFLAG)
		{
		API.sleep (0);
		break;
		}
	if (!loopFLAG) return (-1);
	else return (0);
	}


	/// <summary>
	/// Writes the five communication settings to the log and, like do_shutdown, always returns 0.
	/// </summary>
	public int do_report_comm_parameters ()
        {
	string lpSTATUSmessagetext   = "Default Log Message";
	bool loopFLAG = true;

	while (loopFLAG)
	  {
	  API.sleep (0);
	  lpSTATUSmessagetext = "Multicast Client Interface Address = " + mcastIFaddr;
	  API.log_it (lpSTATUSmessagetext);
	  lpSTATUSmessagetext = "Multicast Server Address = " + mcastSERVERaddr;
	  API.log_it (lpSTATUSmessagetext);
	  lpSTATUSmessagetext = "Multicast Server Port = " + mcastSERVERport.ToString();
	  API.log_it (lpSTATUSmessagetext);

	  lpSTATUSmessagetext = "TCPIP Server Host = " + tcpipSERVERhost;
	  API.log_it (lpSTATUSmessagetext);
	  lpSTATUSmessagetext = "TCPIP Server Port = " + tcpipSERVERport.ToString();
	  API.log_it (lpSTATUSmessagetext);
	  break;
	  }
	while (loopFLAG)
	  {
	  API.sleep (0);
	  break;
	  }
	if (!loopFLAG) return (-1);
	else           return (0);
	}


	/// <summary>
	/// Prepares the data path in order: the CVT (MAX_CHANNELS channels, HEADER_ITEMS header slots),
	/// the multicast client, then STDOUT.create. A failure in either of the first two clears
	/// loopFLAG, skips the later steps and returns -1; a STDOUT failure is logged, but the method
	/// still returns 0.
	/// </summary>
	public int do_initialize ()
        {
	int _L = 0;
	int status = 0;
	bool loopFLAG  = true;
	string lpSTATUSmessagetext = "Default Log Message";

	while (loopFLAG)
		{
		API.sleep (0);
		if (log_debug)
			{
			lpSTATUSmessagetext  = "  DEBUG -- Running 'do_initialize ()'";
			API.log_it (lpSTATUSmessagetext);
			}
		break;
		}
	// Skipped once flgCVTcreated is true; success is judged by CVT.is_open, not by the status from
	// initialize.
	while (loopFLAG && !flgCVTcreated)
		{
		API.sleep (0);
		status = CVT.initialize (null, MAX_CHANNELS, HEADER_ITEMS);
		flgCVTcreated = CVT.is_open ();
		if (!flgCVTcreated)
		  {
		  lpSTATUSmessagetext = "ERROR - Unable to Create CVT shmem";
		  API.log_error (lpSTATUSmessagetext);
		  loopFLAG = false;
		  break;
		  }
		lpSTATUSmessagetext = "The CVT shmem has been created and is ready for use";
		API.log_it (lpSTATUSmessagetext);

		_L = CVT.max_channel_count ();
		lpSTATUSmessagetext = "The CVT Max. Channel Count = " + _L.ToString();
		API.log_it (lpSTATUSmessagetext);

		break;
		}
	while (loopFLAG)
		{
		// A client that is already open is kept and only a warning is logged; this does not count
		// as a failure.
		if (mcastAPIok)
		  {
		  lpSTATUSmessagetext = "WARNING -- The ELRONEX Multicast Client API has already been initialized";
		  API.log_warning (lpSTATUSmessagetext);
		  break;
		  }
		API.sleep (0);
		status    = theDATAreader.open_client (mcastSERVERport, mcastSERVERaddr, mcastIFaddr);
		// The timeout of 250 is set right after opening, so each later receive on this client runs
		// with it.
		theDATAreader.set_time_out (250);
		mcastAPIok = theDATAreader.client_is_open ();
		if (!mcastAPIok)
		  {
		  lpSTATUSmessagetext = "ERROR - Unable to Join ELRONEX Multicast Group";
		  API.log_error(lpSTATUSmessagetext);
		  loopFLAG = false;
		  break;
		  }

		lpSTATUSmessagetext = "The ELRONEX Multicast Client API has been initialized";
		API.log_it (lpSTATUSmessagetext);
		break;
		}
	while (loopFLAG && !flgSTDOUTok)
		{
		API.sleep (0);
		status = STDOUT.create ();
		if (status != 0)
		  {
		  lpSTATUSmessagetext = "ERROR - Unable to Create 'STDOUT SHMEM'";
		  API.log_error (lpSTATUSmessagetext);
		  break;
		  }
		flgSTDOUTok = true;
		lpSTATUSmessagetext = "The 'STDOUT SHMEM' has been Created";
		API.log_it (lpSTATUSmessagetext);
		break;
		}
	while (loopFLAG)
		{
		API.sleep (0);
		break;
		}
	if (!loopFLAG) return (-1);
	else           return (0);
	}

	/// <summary>
	/// Tries one receive into a fresh 66000-byte array and returns 0 if at least one byte arrived,
	/// -1 otherwise. The received bytes are discarded; only their arrival matters to CYCLE_Tick.
	/// </summary>
	public int do_check_input_stream (int _thisCHECKcntr, int _inputCHECKcntr)
        {
	string lpSTATUSmessagetext   = "Default Log Message";
	bool loopFLAG  = true;

	while (loopFLAG)
		{
		API.sleep (0);
		if (log_debug)
			{
			lpSTATUSmessagetext  = "  DEBUG -- Running 'do_check_input_stream ()'";
			API.log_it (lpSTATUSmessagetext);
			}
		break;
		}
	while (loopFLAG)
	  {
	  int status  = 0;
	  byte[] byteARRAY = new byte [66000];
	  API.sleep (0);
	  status = theDATAreader.receive_byte_array (byteARRAY);
		if (status < 1) loopFLAG = false;
	  break;
	  }
	while (loopFLAG)
	  {
	  break;
	  }
	if (!loopFLAG) return (-1);
	else           return (0);
	}


	/// <summary>
	/// Connects to the name server over TCP, replaces the CVT channels with the retrieved tag
	/// names, then rebuilds theTAGtable and the list view from the CVT. Returns -1 if the
	/// connection failed or the tag list was empty; in both cases loopFLAG is false, so the rebuild
	/// at the end is skipped.
	/// </summary>
	public int do_set_cvt ()
        {
	int _I = 0;
	int status = 0;
  	bool loopFLAG = true;
  	string entryVALUE = null;
	string lpSTATUSmessagetext   = "Default Log Message";

	while (loopFLAG)
		{
		API.sleep (0);
		if (log_debug)
			{
			lpSTATUSmessagetext  = "  DEBUG -- Running 'do_set_cvt ()'";
			API.log_it (lpSTATUSmessagetext);
			}
		break;
		}
	while (loopFLAG)
		{
		API.sleep (0);
		status = API.tcpip_client_open (tcpipSERVERhost, tcpipSERVERport);
		tcpipAPIok = API.tcpip_client_is_open ();
		if (!tcpipAPIok)
		  {
		  lpSTATUSmessagetext = "ERROR - Unable to Contact ELRONEX Name Server";
		  API.log_error (lpSTATUSmessagetext);
		  loopFLAG = false;
		  break;
		  }

		lpSTATUSmessagetext = "Connection Accepted by the ELRONEX Name Server; Retrieving Tag Names";
		API.log_it (lpSTATUSmessagetext);
		break;
		}
	// Only one of these two blocks runs, chosen by use_elronex_names. They differ only in which
	// name list is requested.
	while (loopFLAG && tcpipAPIok && !useTSILnames)
		{
		API.sleep (10);
		status = API.tcpip_client_request_tag_names ();
		API.sleep (10);
		numDEFINEDtags = API.tcpip_client_tag_list_length ();
		if (numDEFINEDtags < 1)
		  {
		  lpSTATUSmessagetext = "ERROR - Tag List is Empty; No Tags Defined";
		  API.log_error(lpSTATUSmessagetext);
		  API.tcpip_client_close ();
		  loopFLAG = false;
		  break;
		  }
		lpSTATUSmessagetext = "Number of Defined Tags retrieved from ELRONEX = " + numDEFINEDtags.ToString();
		API.log_it(lpSTATUSmessagetext);

		// CVT.clear drops earlier channels so that a recycle starts from an empty table; channel i
		// gets tag name i, with "none" as the third argument.
		CVT.clear ();
		API.sleep (10);
		for (_I=0; _I<numDEFINEDtags; _I++)
		  {
		  entryVALUE = API.tcpip_client_get_tag_name (_I);
		  CVT.add_channel (_I, entryVALUE, "none");
		  }
		API.sleep (10);
		// The TCP connection is closed on this path as well as on the empty-list path above.
		API.tcpip_client_close ();
		break;
		}
	while (loopFLAG && tcpipAPIok && useTSILnames)
		{
		API.sleep (10);
		status = API.tcpip_client_request_elronex_tag_names ();
		API.sleep (10);
		numDEFINEDtags = API.tcpip_client_tag_list_length ();
		if (numDEFINEDtags < 1)
		  {
		  lpSTATUSmessagetext = "ERROR - Tag List is Empty; No Tags Defined";
		  API.log_error(lpSTATUSmessagetext);
		  API.tcpip_client_close ();
		  loopFLAG = false;
		  break;
		  }
		lpSTATUSmessagetext = "Number of Defined Tags <ELRONEX> retrieved from ELRONEX = " + numDEFINEDtags.ToString();
		API.log_it(lpSTATUSmessagetext);

		CVT.clear ();
		API.sleep (10);
		for (_I=0; _I<numDEFINEDtags; _I++)
		  {
		  entryVALUE = API.tcpip_client_get_elronex_tag_name (_I);
		  CVT.add_channel (_I, entryVALUE, "none");
		  }
		API.sleep (10);
		API.tcpip_client_close ();
		break;
		}
	while (loopFLAG)
		{
		API.sleep (0);
		break;
		}
	while (loopFLAG)
		{
		// The tag table is built from the CVT's own tag list, so row i of theTAGtable and of the
		// list both describe CVT tag i. Spaces are removed from each name and every value starts
		// at 0.
		int _N = CVT.tag_list_length ();
		float InitVALUE = 0;
		string TSILname = "Default";
		string TSILnoSPACE = "Default";
		string[] itemVALUE = new string [4];
		for (_I=0; _I<_N; _I++)
		  {
		  TSILname   = CVT.get_tag_name (_I);
		  TSILnoSPACE = API.remove_char (TSILname, ' ');
		  theTAGtable [_I] = new ITEM_DEF (TSILnoSPACE, _I, InitVALUE);
		  }

		API.sleep (0);
		// The list is cleared and refilled in theTAGtable order; UPDATE_Tick relies on list row i
		// and theTAGtable[i] being the same tag.
		lvREFRESHlist.Items.Clear (); 
		lvREFRESHlist.Update ();
		lvREFRESHlist.Refresh ();
		API.sleep (20);
		for (_I=0; _I<_N; _I++)
		  {
		  itemVALUE [0] = theTAGtable[_I].lpTAGname;
		  itemVALUE [1] = theTAGtable[_I].theREAL4value.ToString ();
		  itemVALUE [2] = theTAGtable[_I].lpSTATUSvalue;
		  // itemVALUE is reused for every row; its first three strings fill the ItemId, Value and
		  // Quality columns.
		  ListViewItem ivitem = new ListViewItem (itemVALUE);
		  lvREFRESHlist.Items.Add (ivitem);
		  }
		break;
		}
        if (!loopFLAG || !tcpipAPIok) return (-1);
	else                         return (0);
	}


	/// <summary>
	/// Receives one multicast packet into lpDATAarray. If it is not empty, parses it, writes the
	/// channel values to the CVT, copies header words 6, 7 and 8 into CVT header slots 0, 1 and 2,
	/// and bumps the CVT buffer id. Returns 0 only when a packet was received and processed; an
	/// empty receive or a closed client returns -1.
	/// </summary>
	public int do_read_input_stream (int _thisREADcntr, int _inputREADcntr)
        {
	int status = 0;
  	bool loopFLAG = true;

	while (loopFLAG && mcastAPIok)
	  {
	  int stream_count = 0;
	  int theNUMBERofChans = 0;

	  // loopFLAG is cleared first and set again only inside the packet branch, so it serves as the
	  // success flag.
	  loopFLAG = false;
	  stream_count = theDATAreader.receive_byte_array (lpDATAarray);
	  // Runs at most once; it acts as an if on stream_count being positive.
	  while (stream_count > 0)
		{
		status = API.data_packet_parse (lpDATAarray, stream_count, useNETWORKorder);
		// At most MAX_CHANNELS (8192) values fit in lpREAL4array's 16001 slots, and 32 header
		// words fit in lpINT32array's 128.
		API.data_packet_real_time_buffer (lpREAL4array, MAX_CHANNELS);
		API.data_packet_real_time_header (lpINT32array, 32);
		theNUMBERofChans = API.data_packet_num_chans ();
		status = CVT.write_data_buffer (lpREAL4array, theNUMBERofChans);
		status = CVT.set_header_item  (lpINT32array[6], 0);
		status = CVT.set_header_item  (lpINT32array[7], 1);
		status = CVT.set_header_item  (lpINT32array[8], 2);
		// UPDATE_Tick watches this id to report whether packets are arriving.
		CVT.bump_buffer_id_value ();
		loopFLAG = true;
		break;
		}
	break;
	}
	while (loopFLAG)
	  {
	  break;
	  }
        if (!loopFLAG || !mcastAPIok) return (-1);
	else                         return (0);
	}


	/// <summary>
	/// Applies one name and value pair from the INI file. Names are compared with API.stricmp,
	/// where 0 means a match; the recognized names are multicast_port, interface_address,
	/// tcpip_port, tcpip_host, use_elronex_names, minimize, log_debug, console and white_board, and
	/// other names change nothing. A null name or value skips both blocks. The result is -1
	/// whenever mcastAPIok is false, as it is while the constructor parses the file.
	/// </summary>
	public int assign_startup_values (string _lpNAMEstring, string _lpVALUEstring)
	  {
	int status = 0;
	bool loopFLAG = true;
	string lpSTATUSmessagetext = "Default Log Message";

	if (_lpNAMEstring == null) loopFLAG = false;
	if (_lpVALUEstring == null) loopFLAG = false;

	while (loopFLAG)
	  {
	  API.sleep (0);
	  status = API.stricmp (_lpNAMEstring, "multicast_port");
	  if (status == 0)
		{
		// Ports are converted with API.atoi; host and interface strings are stored as given.
		mcastSERVERport = API.atoi (_lpVALUEstring);
		lpSTATUSmessagetext = "Multicast Server Port = " + mcastSERVERport.ToString();
		}
	  status = API.stricmp (_lpNAMEstring, "interface_address");
	  if (status == 0)
		{
		mcastIFaddr = _lpVALUEstring;
		lpSTATUSmessagetext = "Multicast Client Interface Address = " + mcastIFaddr;
		}
	  status = API.stricmp (_lpNAMEstring, "tcpip_port");
	  if (status == 0)
		{
		tcpipSERVERport = API.atoi (_lpVALUEstring);
		lpSTATUSmessagetext = "TCPIP Server Port = " + tcpipSERVERport.ToString();
		}
	  status = API.stricmp (_lpNAMEstring, "tcpip_host");
	  if (status == 0)
		{
		tcpipSERVERhost = _lpVALUEstring;
		lpSTATUSmessagetext = "TCPIP Server Host = " + tcpipSERVERhost;
		}
	  status = API.stricmp (_lpNAMEstring, "use_elronex_names");
	  if (status == 0)
		{
		// Switch values accept yes, true or on; any other text, such as no or 1, sets the option
		// to false.
		if      (API.stricmp (_lpVALUEstring, "yes")  == 0) useTSILnames = true;
		else if (API.stricmp (_lpVALUEstring, "true") == 0) useTSILnames = true;
		else if (API.stricmp (_lpVALUEstring, "on")   == 0) useTSILnames = true;
		else useTSILnames = false;
		}
	  break;
	  }
	while (loopFLAG)
	  {
	  API.sleep (0);
	  // The display and logging switches are handled in this second block, under the same null
	  // checks as the first.
	  status = API.stricmp (_lpNAMEstring, "minimize");
	  if (status == 0)
		{
		if      (API.stricmp (_lpVALUEstring, "yes")  == 0) flgMINIMIZEapp = true;
		else if (API.stricmp (_lpVALUEstring, "true") == 0) flgMINIMIZEapp = true;
		else if (API.stricmp (_lpVALUEstring, "on")   == 0) flgMINIMIZEapp = true;
		else flgMINIMIZEapp = false;
		}
	  status = API.stricmp (_lpNAMEstring, "log_debug");
	  if (status == 0)
		{
		if      (API.stricmp (_lpVALUEstring, "yes")  == 0) log_debug = true;
		else if (API.stricmp (_lpVALUEstring, "true") == 0) log_debug = true;
		else if (API.stricmp (_lpVALUEstring, "on")   == 0) log_debug = true;
		else log_debug = false;
		}
	  status = API.stricmp (_lpNAMEstring, "console");
	  if (status == 0)
		{
		if      (API.stricmp (_lpVALUEstring, "yes")  == 0) console = true;
		else if (API.stricmp (_lpVALUEstring, "true") == 0) console = true;
		else if (API.stricmp (_lpVALUEstring, "on")   == 0) console = true;
		else console = false;
		}
	  status = API.stricmp (_lpNAMEstring, "white_board");
	  if (status == 0)
		{
		if      (API.stricmp (_lpVALUEstring, "yes")  == 0) white_board = true;
		else if (API.stricmp (_lpVALUEstring, "true") == 0) white_board = true;
		else if (API.stricmp (_lpVALUEstring, "on")   == 0) white_board = true;
		else white_board = false;
		}
	  break;
	  }
	while (loopFLAG)
	  {
	  API.sleep (0);
	  break;
	  }
	if (!loopFLAG || !mcastAPIok) return (-1);
	else                              return (0);
	  }

		

	}
}
