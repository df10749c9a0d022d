// Tests of the jobs in ../shared/JOBS.md, through CvtManager as Main joins it, with the stand-in
// servers of stubs/ started as processes. The manager's state is static, as in one running program,
// so the tests sit in one class and run one after another; Start resets the flags a new process has.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CylaLin;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Drives CvtManager end to end: each test writes the settings file, resets the manager's static
/// flags and builds a new form, starting the NameServer or MulticastSource programs under mono
/// where a test needs them. Because the form runs on WinForms timers, PumpUntil pumps the message
/// loop on the test thread so those timers fire while a condition is awaited. Console output is
/// captured, so assertions read the manager's log lines. Dispose disposes the last form and kills
/// any programs still running, leaving the ports free for the next test.
/// </summary>
public class CvtManagerTests : IDisposable
{
	/// <summary>
	/// The settings file the CvtManager constructor parses; Start overwrites it each test, and one
	/// test deletes it to see the manager warn and keep earlier values.
	/// </summary>
	const string INI_FILE = "C:\\ELRONEX\\Default\\Services\\Bin\\CVT_Multicast_Manager.ini";
	/// <summary>
	/// NameServer listens here and the settings point tcpip_port here, so do_set_cvt reaches it.
	/// </summary>
	const int NAME_PORT = 50655;
	/// <summary>
	/// API.write_log writes to Console, so every log line lands here as "time logger LEVEL
	/// message".
	/// </summary>
	readonly StringWriter log = new StringWriter ();
	readonly List<Process> stubs = new List<Process> ();
	CvtManager form;

	public CvtManagerTests () { Console.SetOut (log); }

	/// <summary>
	/// Waiting for each kill to finish matters because the next test's NameServer must listen on
	/// the same port.
	/// </summary>
	public void Dispose ()
	{
		if (form != null) form.Dispose ();
		foreach (Process stub in stubs.Where (s => !s.HasExited)) { stub.Kill (); stub.WaitForExit (); }
	}

	/// <summary>
	/// Test settings are appended after the defaults, and a later line wins: the settings test
	/// gives tcpip_port 50655 then 50700 and expects 50700.
	/// </summary>
	CvtManager Start (string settings = "")
	{
		File.WriteAllText (INI_FILE, "# test settings\nmulticast_port=13230\ninterface_address=127.0.0.1\ntcpip_port=" + NAME_PORT
			+ "\ntcpip_host=localhost\nuse_elronex_names=no\nminimize=no\nlog_debug=yes\n" + settings);
		// Sets the flags as a fresh process has them; with the three created/ok flags false, the
		// first do_initialize creates the CVT, multicast client and STDOUT again.
		foreach (string flag in new[] { "run_flag", "flgDISPLAYconfig" }) Field (flag).SetValue (null, true);
		foreach (string flag in new[] { "flgCVTcreated", "mcastAPIok", "flgSTDOUTok" }) Field (flag).SetValue (null, false);
		return form = new CvtManager ();
	}

	/// <summary>
	/// Searches static and instance fields together, so the same lookup finds the static flags and
	/// the per-form timers.
	/// </summary>
	static FieldInfo Field (string name)
	{
		return typeof (CvtManager).GetField (name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
	}

	/// <summary>
	/// Static fields are read with a null target, instance fields from the current form.
	/// </summary>
	object Get (string name) { FieldInfo field = Field (name); return field.GetValue (field.IsStatic ? null : form); }

	ListView List { get { return (ListView) form.Controls ["lvREFRESHlist"]; } }

	string Log { get { return log.ToString (); } }

	/// <summary>
	/// The last argument is file content: it is written to a temporary file and replaced in args by
	/// that file's path. The exe is looked for beside the test assembly.
	/// </summary>
	Process StartStub (string exe, params string[] args)
	{
		string file = Path.GetTempFileName ();
		File.WriteAllText (file, args [args.Length - 1]);
		args [args.Length - 1] = file;
		Process stub = Process.Start (new ProcessStartInfo ("mono", Path.Combine (AppDomain.CurrentDomain.BaseDirectory, exe) + " " + string.Join (" ", args)) { UseShellExecute = false });
		stubs.Add (stub);
		return stub;
	}

	/// <summary>
	/// Each probe connection is closed at once; NameServer serves one client at a time and moves on
	/// only after the client's stream ends, so the manager's later connection is then accepted.
	/// </summary>
	void StartNameServer (string tagFile)
	{
		StartStub ("NameServer.exe", NAME_PORT.ToString (), tagFile);
		Assert.True (PumpUntil (() => { try { new TcpClient ("localhost", NAME_PORT).Close (); return true; } catch (SocketException) { return false; } }, 10));
	}

	/// <summary>
	/// Port 13230 matches the multicast_port that Start writes, and the group is the one the
	/// configuration box reports with these settings.
	/// </summary>
	Process StartSource (string valuesFile) { return StartStub ("MulticastSource.exe", "234.55.66.77", "13230", valuesFile); }

	/// <summary>
	/// The condition is checked before each pump, so an already true condition returns at once;
	/// otherwise false once the limit in seconds has passed.
	/// </summary>
	static bool PumpUntil (Func<bool> done, double seconds)
	{
		Stopwatch watch = Stopwatch.StartNew ();
		while (!done ())
			{
			if (watch.Elapsed.TotalSeconds > seconds) return false;
			Application.DoEvents ();
			Thread.Sleep (10);
			}
		return true;
	}

	// Tries up to 40 receives of 250 ms each.
	static bool Receives (Func<int> receive) { return Enumerable.Range (0, 40).Any (_ => receive () == 0); }

	/// <summary>
	/// Checked right after construction: the three timers are already enabled without Show.
	/// </summary>
	[Fact]
	public void Start_OpensManagerWindowAndStartsTimers ()
	{
		Start ();
		Assert.Equal ("TSILx .Net CVT-Multicast Manager", form.Text);
		Assert.Equal (new[] { "ItemId", "Value", "Quality" }, List.Columns.Cast<ColumnHeader> ().Select (c => c.Text));
		Assert.NotNull (form.Controls ["tbxCONFIGarea"]);
		Assert.NotNull (form.Controls ["tbxSTATUSarea"]);
		foreach (string timer in new[] { "theWATCHDOGtimer", "theUPDATEtimer", "theCYCLEtimer" })
			Assert.True (((System.Windows.Forms.Timer) Get (timer)).Enabled);
	}

	/// <summary>
	/// Exercises the parser: blanks around '=' are trimmed, a '#' line is skipped, a key without
	/// '=' leaves the host at localhost, "ON" reads as yes, while "False" and "maybe" both read as
	/// no.
	/// </summary>
	[Fact]
	public void StartupSettings_AppliedFromIni_DefaultsKeptWithoutIt ()
	{
		Start ("tcpip_port = 50700\n# tcpip_port=1\ntcpip_host\nuse_elronex_names=ON\nlog_debug=False\nminimize=maybe\n");
		Assert.Equal (50700, Get ("tcpipSERVERport"));
		Assert.Equal ("localhost", Get ("tcpipSERVERhost"));
		Assert.Equal (13230, Get ("mcastSERVERport"));
		Assert.True ((bool) Get ("useTSILnames"));
		Assert.False ((bool) Get ("log_debug"));
		Assert.False ((bool) Get ("flgMINIMIZEapp"));
		Assert.Matches ("INFO +tcpip_port\r?\n.*INFO +50700", Log);
		Assert.Contains ("TCPIP Server Port = 50700", Log);
		// With the file gone a new form logs the parse warning, yet the port stays 50700 from the
		// previous parse rather than being reset.
		form.Dispose ();
		File.Delete (INI_FILE);
		log.GetStringBuilder ().Clear ();
		form = new CvtManager ();
		Assert.Matches ("CVT Manager +WARNING +ERROR -- Unable to Parse Startup", Log);
		Assert.Contains ("TCPIP Server Port = 50700", Log);
	}

	/// <summary>
	/// The box stays empty until the form's timers fill it, about three seconds in; 2.5 to 6
	/// seconds allows for pumping delays.
	/// </summary>
	[Fact]
	public void ConfigurationBox_ShowsSettingsAboutThreeSecondsAfterStart ()
	{
		Start ();
		Control box = form.Controls ["tbxCONFIGarea"];
		Stopwatch watch = Stopwatch.StartNew ();
		Assert.True (PumpUntil (() => box.Text != "", 8));
		Assert.InRange (watch.Elapsed.TotalSeconds, 2.5, 6);
		foreach (string line in new[] { "TCPIP Server Host = localhost", "TCPIP Server Port = 50655", "Multicast Interface = 127.0.0.1",
			"Multicast Address   = 234.55.66.77", "Multicast Port            = 13230" })
			Assert.Contains (line, box.Text);
	}

	/// <summary>
	/// A second call finds the flags set, returns 0 and logs nothing created.
	/// </summary>
	[Fact]
	public void Initialize_CreatesEachPartOnce ()
	{
		Start ();
		Assert.Equal (0, form.do_initialize ());
		Assert.True (CVT.is_open ());
		Assert.Contains ("The CVT Max. Channel Count = 8192", Log);
		Assert.Contains ("The ELRONEX Multicast Client API has been initialized", Log);
		Assert.Contains ("The 'STDOUT SHMEM' has been Created", Log);
		log.GetStringBuilder ().Clear ();
		Assert.Equal (0, form.do_initialize ());
		Assert.Contains ("has already been initialized", Log);
		Assert.DoesNotContain ("created", Log, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// An unparsable interface address makes the multicast join fail; the timers then drive the
	/// shutdown states, logged in that order, and clear run_flag within five seconds.
	/// </summary>
	[Fact]
	public void Initialize_FailedMulticastJoin_ShutsDownAndClearsRunFlag ()
	{
		Start ("interface_address=no.such.interface\n");
		Assert.True (PumpUntil (() => !(bool) Get ("run_flag"), 5));
		Assert.Matches ("CVT Manager +ERROR +ERROR - Unable to Join ELRONEX Multicast Group", Log);
		Assert.Matches ("STATE CHANGE -- SHUTDOWN(.|\n)*STATE CHANGE -- EXIT CYCLIC LOOP", Log);
	}

	/// <summary>
	/// With no source running, the receive times out and gives -1; after the source starts,
	/// Receives retries until a packet arrives.
	/// </summary>
	[Fact]
	public void StreamCheck_ZeroOnPacket_MinusOneOnTimeout ()
	{
		Start ().do_initialize ();
		Assert.Equal (-1, form.do_check_input_stream (0, 0));
		StartSource ("1,2,3");
		Assert.True (Receives (() => form.do_check_input_stream (0, 0)));
	}

	/// <summary>
	/// The CVT keeps "Tank Level" while the list shows "TankLevel", value "0" and quality "ok";
	/// after the setting changes at runtime, the alternate names are loaded, "TK 101" appearing as
	/// "TK101".
	/// </summary>
	[Fact]
	public void SetCvt_LoadsTagNames_OrAlternateNamesWithThatSetting ()
	{
		Start ().do_initialize ();
		StartNameServer ("Tank Level,TK 101\nPump Speed,P201\n");
		Assert.Equal (0, form.do_set_cvt ());
		Assert.Equal (2, CVT.tag_list_length ());
		Assert.Equal ("Tank Level", CVT.get_tag_name (0));
		Assert.Equal (new[] { "TankLevel", "0", "ok" }, List.Items [0].SubItems.Cast<ListViewItem.ListViewSubItem> ().Select (s => s.Text).Take (3));
		Assert.Equal ("PumpSpeed", List.Items [1].Text);
		form.assign_startup_values ("use_elronex_names", "yes");
		Assert.Equal (0, form.do_set_cvt ());
		Assert.Equal (new[] { "TK101", "P201" }, List.Items.Cast<ListViewItem> ().Select (i => i.Text));
	}

	/// <summary>
	/// An empty tag file makes the server answer a count of 0, which do_set_cvt rejects, and it
	/// leaves the client connection closed.
	/// </summary>
	[Fact]
	public void SetCvt_FailsWithoutServer_OrWithEmptyTagList ()
	{
		Start ().do_initialize ();
		Assert.Equal (-1, form.do_set_cvt ());
		Assert.Contains ("ERROR - Unable to Contact ELRONEX Name Server", Log);
		StartNameServer ("");
		Assert.Equal (-1, form.do_set_cvt ());
		Assert.Contains ("ERROR - Tag List is Empty; No Tags Defined", Log);
		Assert.False (API.tcpip_client_is_open ());
	}

	/// <summary>
	/// The header array is read by reflection as the CVT's own array, so it shows the second read's
	/// values without another lookup: a first sequence of 5 gives 6 next and buffer id 2.
	/// </summary>
	[Fact]
	public void ReadInputStream_WritesValuesAndHeaderWordsIntoCvt ()
	{
		Start ().do_initialize ();
		StartSource ("15,-2,300");
		Assert.True (Receives (() => form.do_read_input_stream (0, 0)));
		Assert.Equal (1, CVT.buffer_id ());
		float[] values = new float [8];
		Assert.Equal (3, CVT.real_time_buffer (values, 8));
		Assert.Equal (new[] { 15f, -2f, 300f }, values.Take (3));
		int[] header = (int[]) typeof (CVT).GetField ("lpHEADERitems", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);
		int sequence = header [0];
		Assert.InRange (header [1], DateTimeOffset.UtcNow.ToUnixTimeSeconds () - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds ());
		Assert.InRange (header [2], 0, 999);
		Assert.Equal (0, form.do_read_input_stream (0, 0));
		Assert.Equal (sequence + 1, header [0]);
		Assert.Equal (2, CVT.buffer_id ());
	}

	/// <summary>
	/// No do_ calls are made here; the form's timers alone fetch the three names and fill the
	/// values from packets.
	/// </summary>
	[Fact]
	public void UpdateTick_ShowsPacketValuesAndReceivingStatus ()
	{
		StartNameServer ("Tank Level,TK101\nPump Speed,P201\nFlow,F1\n");
		StartSource ("15,-2,300");
		Control status = Start ().Controls ["tbxSTATUSarea"];
		Assert.True (PumpUntil (() => List.Items.Count == 3 && List.Items [2].SubItems [1].Text == "300"
			&& status.Text.StartsWith ("Receiving Data Packets From Multicast Server"), 15));
		Assert.Equal ("-2", List.Items [1].SubItems [1].Text);
		Assert.Contains ("Last Error = 0", status.Text);
	}

	/// <summary>
	/// After the source is killed, reads fail until the CVT error code becomes -54; the list and
	/// CVT are then emptied, and a new source brings back error 0, value 8 and a logged recycle.
	/// </summary>
	[Fact]
	public void Recycle_AfterFailedReads_EmptiesListAndCvt_ThenRefetchesWhenPacketsReturn ()
	{
		StartNameServer ("Tank Level,TK101\n");
		Process source = StartSource ("7");
		Control status = Start ().Controls ["tbxSTATUSarea"];
		Assert.True (PumpUntil (() => List.Items.Count == 1 && List.Items [0].SubItems [1].Text == "7", 15));
		source.Kill ();
		source.WaitForExit ();
		Assert.True (PumpUntil (() => CVT.get_last_error () == -54, 10));
		Assert.True (PumpUntil (() => List.Items.Count == 0 && CVT.tag_list_length () == 0, 5));
		Assert.True (PumpUntil (() => status.Text.StartsWith ("Data Packets From Multicast Server NOT Available"), 5));
		StartSource ("8");
		Assert.True (PumpUntil (() => CVT.get_last_error () == 0 && List.Items.Count == 1 && List.Items [0].SubItems [1].Text == "8", 15));
		Assert.Contains ("STATE CHANGE -- RECYCLE CVT", Log);
	}

	[Fact]
	public void MinimizeSetting_StartsWindowMinimized ()
	{
		Assert.Equal (FormWindowState.Minimized, Start ("minimize=Yes\n").WindowState);
	}

	/// <summary>
	/// Debug lines are logged at INFO with a "  DEBUG --" prefix, and assign_startup_values
	/// switches them on at runtime.
	/// </summary>
	[Fact]
	public void Logging_CarriesLoggerNameAndLevel_LogDebugSwitchesDebugLines ()
	{
		Start ("log_debug=no\n").do_shutdown ();
		Assert.DoesNotContain ("DEBUG", Log);
		form.assign_startup_values ("log_debug", "TRUE");
		form.do_shutdown ();
		Assert.Matches ("CVT Manager +INFO +  DEBUG -- Running 'do_shutdown \\(\\)'", Log);
	}

	/// <summary>
	/// Closing a shown form disposes it, which also stops the three timers.
	/// </summary>
	[Fact]
	public void Close_DisposesFormAndStopsTimers ()
	{
		Start ().Show ();
		form.Close ();
		Assert.True (form.IsDisposed);
		Assert.Contains ("DISPOSE -- Clean Up Resources", Log);
		foreach (string timer in new[] { "theWATCHDOGtimer", "theUPDATEtimer", "theCYCLEtimer" })
			Assert.False (((System.Windows.Forms.Timer) Get (timer)).Enabled);
	}

	/// <summary>
	/// 34 words, 136 bytes: a 32-word header giving 2 channels and sequence 42, then 2.5 and -1 as
	/// float bit patterns, each word optionally put in network order.
	/// </summary>
	static byte[] Packet (bool bigEndian)
	{
		int[] words = new int [34];
		words [0] = 2;
		words [6] = 42;
		words [32] = BitConverter.ToInt32 (BitConverter.GetBytes (2.5f), 0);
		words [33] = BitConverter.ToInt32 (BitConverter.GetBytes (-1f), 0);
		return words.SelectMany (w => BitConverter.GetBytes (bigEndian ? IPAddress.HostToNetworkOrder (w) : w)).ToArray ();
	}

	/// <summary>
	/// Parsed as host order on a little-endian host, the big-endian channel count 00 00 00 02 reads
	/// as 33554432, above the 136 / 4 - 32 = 2 channels that fit, so the parse gives -1.
	/// </summary>
	[Fact]
	public void PacketParser_ReadsNetworkByteOrderOnlyWhenFlagSet ()
	{
		foreach (bool networkOrder in new[] { true, false })
			{
			Assert.Equal (0, API.data_packet_parse (Packet (networkOrder), 136, networkOrder));
			float[] values = new float [4];
			int[] header = new int [32];
			Assert.Equal (2, API.data_packet_real_time_buffer (values, 4));
			API.data_packet_real_time_header (header, 32);
			Assert.Equal (new[] { 2.5f, -1f }, values.Take (2));
			Assert.Equal (42, header [6]);
			}
		Assert.Equal (-1, API.data_packet_parse (Packet (true), 136, false));
	}
}
