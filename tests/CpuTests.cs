/*
 * Checks that CmdCheckCPU sorts processors into low and high from the name and speed it reads from
 * the registry. Mono's registry is pointed at a temp folder, and the started program inherits that
 * setting.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace EeePlay.Tests
{
	public class CpuTests
	{
		[Fact]
		public void CheckCPUTellsLowFromHigh()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "EeePlay.Tests.registry"));
			// Speed alone does not decide: 1200 MHz gives high while 1600 MHz gives low.
			string[,] processors =
			{
				{ "Intel(R) Atom(TM) CPU N270 @ 1.60GHz", "1600", "CKCPlow" },
				{ "Intel(R) Pentium(R) M processor 1.60GHz", "1600", "CKCPlow" },
				{ "Intel(R) Pentium(R) Dual CPU E2160 @ 1.80GHz", "1800", "CKCPhigh" },
				{ "Intel(R) Core(TM)2 Duo CPU U7600 @ 1.20GHz", "1200", "CKCPhigh" },
			};
			for (int i = 0; i < processors.GetLength(0); i++)
			{
				// Written before each start, so the program reads this row's values.
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
				{
					key.SetValue("ProcessorNameString", processors[i, 0]);
					key.SetValue("~MHz", int.Parse(processors[i, 1]));
				}
				using (Movie movie = new Movie(null))
				{
					movie.Call("setSWFIsReady");
					Assert.Equal(processors[i, 2], movie.Ask("CmdCheckCPU"));
				}
			}
		}
	}
}
