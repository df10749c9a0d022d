//
//   STAND-IN for the ELRONEX STDOUT library: the program's standard-output shared memory, here a
//   memory-mapped region held by the process. Written from its caller in src/CvtManager.cs.
//
using System;
using System.IO.MemoryMappedFiles;

namespace CylaLin
{
	public class STDOUT
	{
	private static MemoryMappedFile theSHMEM = null;

	// 0 on success, -1 when the region can't be made.
	public static int create ()
		{
		try
			{
			theSHMEM = MemoryMappedFile.CreateOrOpen ("ELRONEX_STDOUT", 65536);
			return (0);
			}
		catch (Exception)
			{
			return (-1);
			}
		}
	}
}
