/*
 * Starts the program through Movie with a small controller file, sends command names as the
 * movie's calls and checks the string of each newMessage reply. Ready sends setSWFIsReady first,
 * because replies made before it are dropped. Sample lines appended to the device file while the
 * program runs stand for controller input. NextMessage takes the resulting messages in order and
 * passes over the return values printed for each call.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace EeePlay.Tests
{
	public class ControllerTests
	{
		private const string Controller = "devices 1\nmode 1\nbind 5\nbattery 100 50\n";

		private static Movie Ready(string device)
		{
			Movie movie = new Movie(device);
			movie.Call("setSWFIsReady");
			return movie;
		}

		[Fact]
		public void CheckDongelFindsTheController()
		{
			using (Movie movie = Ready(Controller))
				Assert.Equal("CmdDtrue", movie.Ask("CmdCheckDongel"));
		}

		[Fact]
		public void EnableGMCStartsPolling()
		{
			using (Movie movie = Ready(Controller))
			{
				Assert.Equal("CmdGtrue", movie.Ask("CmdEnableGMC"));
				// A sample appended after polling starts must reach the movie as a gesture
				// message.
				File.AppendAllText(movie.Device, "sample 0 0 0x00010001\n");
				Assert.Equal("MSRT01", movie.NextMessage());
			}
		}

		[Fact]
		public void SetModesAnswerTrue()
		{
			using (Movie movie = Ready(Controller))
			{
				Assert.Equal("CmdPtrue", movie.Ask("CmdSetPointer"));
				Assert.Equal("CmdMtrue", movie.Ask("CmdSetMotion"));
				Assert.Equal("CmdTtrue", movie.Ask("CmdSetTilt"));
			}
		}

		[Fact]
		public void GetModeReadsTheControllersMode()
		{
			using (Movie movie = Ready(Controller))
			{
				Assert.Equal("CmdGtrue", movie.Ask("CmdEnableGMC"));
				Assert.Equal("ModeMotion", movie.Ask("CmdGetMode"));
				// The setters' replies are not checked here; each one changes what CmdGetMode
				// reports next.
				movie.Ask("CmdSetPointer");
				Assert.Equal("ModePoint0", movie.Ask("CmdGetMode"));
				movie.Ask("CmdSetTilt");
				Assert.Equal("ModeisTilt", movie.Ask("CmdGetMode"));
			}
		}

		[Fact]
		public void CheckBindingGivesTheBindNumberInHex()
		{
			using (Movie movie = Ready(Controller))
			{
				movie.Ask("CmdCheckDongel");
				// Bind 5 from the controller file comes back as 0x05.
				Assert.Equal("ckbd0x05", movie.Ask("CmdCheckBinding"));
			}
		}

		[Fact]
		public void BatteriesAreReadFromMasterAndSlave()
		{
			using (Movie movie = Ready(Controller))
			{
				movie.Ask("CmdCheckDongel");
				// Battery 100 comes back as 0x64 and 50 as 0x32, for master and slave.
				Assert.Equal("CKBTMS64", movie.Ask("CmdMasterBattery"));
				Assert.Equal("CKBTSL32", movie.Ask("CmdSlaveBattery"));
			}
		}

		[Fact]
		public void StreamSendsTiltGesturesAndButtons()
		{
			using (Movie movie = Ready("devices 1\nmode 4\n"))
			{
				Assert.Equal("CmdGtrue", movie.Ask("CmdEnableGMC"));
				File.AppendAllText(movie.Device, "sample 5 300 0x00030002 0\n");
				Assert.Equal("MSXY044005", movie.NextMessage());
				Assert.Equal("MSLF03", movie.NextMessage());
				Assert.Equal("Butn01", movie.NextMessage());
				File.AppendAllText(movie.Device, "sample 0 0 0 0 1 12\n");
				Assert.Equal("MSXY000000", movie.NextMessage());
				Assert.Equal("Butn01", movie.NextMessage());
				Assert.Equal("Butn02", movie.NextMessage());
				File.AppendAllText(movie.Device, "sample 0 0 0 18\n");
				Assert.Equal("MSXY000000", movie.NextMessage());
				Assert.Equal("Butn00", movie.NextMessage());
				string[] gestures = { "MSRT01", "MSLF01", "MSUP01", "MSDN01", "MSFR01" };
				// Codes 1 to 5 each give the gesture string at index code minus one, always after
				// a position message.
				for (int code = 1; code <= 5; code++)
				{
					File.AppendAllText(movie.Device, "sample 0 0 0x0001000" + code + "\n");
					Assert.Equal("MSXY000000", movie.NextMessage());
					Assert.Equal(gestures[code - 1], movie.NextMessage());
				}
			}
		}

		[Fact]
		public void DisableGMCStopsPolling()
		{
			using (Movie movie = Ready(Controller))
			{
				Assert.Equal("CmdGtrue", movie.Ask("CmdEnableGMC"));
				Assert.Equal("", movie.Ask("CmdDisableGMC"));
				File.AppendAllText(movie.Device, "sample 0 0 0x00010001\n");
				// Gives any polling still running time to send the sample; a stray message would
				// be taken by the next Ask in place of its answer.
				Thread.Sleep(500);
				Assert.Equal("Modegtfail", movie.Ask("CmdGetMode"));
			}
		}

		[Fact]
		public void ExitRepliesThenEnds()
		{
			using (Movie movie = Ready(Controller))
			{
				Assert.Equal("", movie.Ask("CmdExit"));
				// Waits up to ten seconds for the process to exit.
				Assert.True(movie.Ended());
			}
		}

		[Fact]
		public void NoDongleAnswersFalse()
		{
			// No GMC_DEVICE is set, so every command answers with its false or fail form.
			using (Movie movie = Ready(null))
			{
				Assert.Equal("CmdDfalse", movie.Ask("CmdCheckDongel"));
				Assert.Equal("CmdGfalse", movie.Ask("CmdEnableGMC"));
				Assert.Equal("CmdPfalse", movie.Ask("CmdSetPointer"));
				Assert.Equal("CmdMfalse", movie.Ask("CmdSetMotion"));
				Assert.Equal("CmdTfalse", movie.Ask("CmdSetTilt"));
				Assert.Equal("Modegtfail", movie.Ask("CmdGetMode"));
				Assert.Equal("ckbdfail", movie.Ask("CmdCheckBinding"));
				Assert.Equal("CKBTfail", movie.Ask("CmdMasterBattery"));
			}
		}
	}
}
