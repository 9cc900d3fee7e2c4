using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

// Each test starts the program; one at a time keeps their timing apart.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EeePlay.Tests
{
	/// <summary>
	/// The program started from its output folder, as the README starts it, with the movie's calls
	/// typed on its standard input and what it hands the movie read from its standard output.
	/// </summary>
	sealed class Movie : IDisposable
	{
		private readonly Process program;
		private readonly BlockingCollection<string> output = new BlockingCollection<string>();

		/// <summary>The controller file the driver stand-in reads, or null for no dongle.</summary>
		public readonly string Device;

		public Movie(string device)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "EeePlay.exe");
			start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.EnvironmentVariables.Remove("GMC_DEVICE");
			if (device != null)
			{
				Device = Path.GetTempFileName();
				File.WriteAllText(Device, device);
				start.EnvironmentVariables["GMC_DEVICE"] = Device;
			}
			program = Process.Start(start);
			program.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Add(e.Data); };
			program.BeginOutputReadLine();
		}

		public void Call(string name)
		{
			program.StandardInput.WriteLine(name);
			program.StandardInput.Flush();
		}

		public string Next()
		{
			string line;
			Assert.True(output.TryTake(out line, 20000), "the program printed nothing more");
			return line;
		}

		/// <summary>The string of the next newMessage call, passing over the answers to the movie's calls.</summary>
		public string NextMessage()
		{
			string line;
			while (!(line = Next()).StartsWith("<invoke"))
			{
			}
			return XElement.Parse(line).Value;
		}

		public string Ask(string command)
		{
			Call(command);
			return NextMessage();
		}

		public bool Ended()
		{
			return program.WaitForExit(10000);
		}

		public void Dispose()
		{
			if (!program.HasExited)
				program.Kill();
			if (Device != null)
				File.Delete(Device);
		}
	}
}
