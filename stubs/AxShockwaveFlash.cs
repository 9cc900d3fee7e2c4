// Stand-in for the Flash Player's ActiveX control, which can't run here: it shows nothing. Once a movie
// file is loaded, the movie's calls are the lines typed on standard input, one function name a line;
// what the host hands the movie is printed on standard output.
using System;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Threading;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
	public delegate void FlashCallEventHandler(object sender, string request);

	public class AxShockwaveFlash : Control, ISupportInitialize
	{
		public AxHost.State OcxState { get; set; }

		/// <summary>
		/// Raised on the UI thread for each call the movie makes, with the player's XML request.
		/// </summary>
		public event FlashCallEventHandler FlashCall;

		public void BeginInit() { }

		public void EndInit() { }

		public void LoadMovie(int layer, string url)
		{
			if (!File.Exists(url))
				return;
			new Thread(ReadCalls) { IsBackground = true }.Start();
		}

		private void ReadCalls()
		{
			string name;
			while ((name = Console.ReadLine()) != null)
			{
				string request = "<invoke name=\"" + SecurityElement.Escape(name) + "\" returntype=\"xml\"><arguments></arguments></invoke>";
				Invoke((MethodInvoker)delegate
				{
					if (FlashCall != null)
						FlashCall(this, request);
				});
			}
		}

		public void CallFunction(string request)
		{
			Console.WriteLine(request);
		}

		public void SetReturnValue(string returnValue)
		{
			Console.WriteLine(returnValue);
		}
	}
}
