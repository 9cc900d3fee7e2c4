/*
 * Hosts a full-screen Flash movie and bridges it to the motion controller driver. The movie calls
 * in through the ExternalInterface proxy: isReady and setSWFIsReady are answered at once, and any
 * other name runs on backgroundWorker2. That worker calls the driver and returns a short status
 * string, which sendMessage passes back as newMessage. Once the device is enabled,
 * backgroundWorker1 polls samples in lockstep with its ProgressChanged handler through
 * sampleShown, turning tilt, gesture and button data into further messages. bDeviceIndex and
 * bGMCMode are read and written from several threads without locking.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using System.Runtime.InteropServices;
using System.IO;
using System.Security.Permissions;
using System.Runtime;
using System.Security.AccessControl;

using Microsoft.Win32;
using Flash.External;


namespace EeePlay
{
	public class EeePlay : Form
	{
		// GMC Mode
		enum GMCMode { NONE = 0, MOTION, POINTER, TILT };

		// Windows Functions
		const int GWL_WNDPROC = -4;
		const int WM_RBUTTONDOWN = 0x0204;
		public delegate IntPtr FlaWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
		public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, FlaWndProc wndProc);
		[DllImport("user32.dll", EntryPoint = "CallWindowProc", CharSet = CharSet.Auto)]
		public static extern IntPtr CallWindowProc(IntPtr wndProc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		private IntPtr OldWndProc = IntPtr.Zero;
		
		/// <summary>
		/// Swallows WM_RBUTTONDOWN by returning zero, so the Flash control never sees a
		/// right-button press. Every other message goes to the previous window procedure.
		/// </summary>
		private IntPtr FlashWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			// for shockwave flash mouse event
			switch (msg)
			{
				case WM_RBUTTONDOWN:
					return IntPtr.Zero;
			}
			return CallWindowProc(OldWndProc, hWnd, msg, wParam, lParam);
		}
		private BackgroundWorker backgroundWorker1;
		private BackgroundWorker backgroundWorker2;
		private ExternalInterfaceProxy proxy;

		/// <summary>
		/// Holds the delegate passed to SetWindowLong, so the garbage collector can't reclaim it
		/// while the native window still calls through its pointer.
		/// </summary>
		private FlaWndProc Wpr;
		/// <summary>
		/// Filled by Get_GMCData. Display_RawData reads only GMCAction1: its low 16 bits hold a
		/// gesture code and its high 16 bits a value.
		/// </summary>
		uint GMCAction1;
		uint GMCAction2;
		/// <summary>
		/// 2 means no device has been chosen yet. Enable_GMC refuses to proceed while the index is
		/// 2, and Check_Dongle sets it to 0 once any device is counted.
		/// </summary>
		byte bDeviceIndex = 2;

		/// <summary>
		/// Written by the polling thread and read by the ProgressChanged handler. The sampleShown
		/// handshake keeps the two from running at the same time.
		/// </summary>
		ASUSengineIO.DIJOYSTATE2 GMCData;
		// Set by the ProgressChanged handler once it has sent the sample on.
		AutoResetEvent sampleShown = new AutoResetEvent(false);
		/// <summary>
		/// Last mode read back from the driver, or NONE when nothing is enabled. The Set_*_Mode
		/// methods skip the driver call when it already matches.
		/// </summary>
		GMCMode bGMCMode;

		private System.ComponentModel.IContainer components;
		private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

		public EeePlay()
		{
			this.InitializeComponent();
 
			backgroundWorker1 = new BackgroundWorker();
			backgroundWorker1.WorkerReportsProgress = true;
			backgroundWorker1.WorkerSupportsCancellation = true;
			backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
			backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
			backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);

			backgroundWorker2 = new BackgroundWorker();
			backgroundWorker2.DoWork += new DoWorkEventHandler(backgroundWorker2_DoWork);
			backgroundWorker2.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker2_RunWorkerCompleted);
		}
		
		private void EeePlay_Load(object sender, EventArgs e)
		{
			string fileName = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "EeePlay.swf";
			axShockwaveFlash1.LoadMovie(0, fileName);

			Wpr = new FlaWndProc(this.FlashWndProc);
			// Subclasses the Flash control's window so that FlashWndProc sees its messages first.
			// The returned pointer is the previous procedure that FlashWndProc forwards to.
			OldWndProc = SetWindowLong(axShockwaveFlash1.Handle, GWL_WNDPROC, Wpr);

			proxy = new ExternalInterfaceProxy(axShockwaveFlash1);
			proxy.ExternalInterfaceCall += new ExternalInterfaceCallEventHandler(proxy_ExternalInterfaceCall);

			// isReady reports this flag to the movie, so the host counts as ready only once the
			// proxy exists.
			appReady = true;
		}

		private void EeePlay_FormClosed(object sender, FormClosedEventArgs e)
		{
		}

		private string Check_Dongle()
		{
			string functionResult = "CmdDfalse";
			byte bDeviceCount = 0;
			
			// The return value is ignored. If the call fails, bDeviceCount stays 0 and the dongle
			// is reported missing.
			ASUSengineIO.Get_Joystick_Count(ref bDeviceCount);
			if( bDeviceCount == 0 )
			{
				functionResult = "CmdDfalse";
				bGMCMode = GMCMode.NONE;
			}
			else
			{
				bDeviceIndex = 0; // always use first device
				functionResult = "CmdDtrue";
			}
			return functionResult;
		}		

		public string Enable_GMC()
		{
			string functionResult = "CmdGfalse";
			bool ret = false;

			// A mode other than NONE means the device is already enabled, so the driver isn't
			// enabled twice.
			if( bGMCMode != GMCMode.NONE)
			{
				functionResult = "CmdGtrue";
				return functionResult;
			}

			if( bDeviceIndex == 2 )
			{
				functionResult = "CmdGfalse";
				return functionResult;
			}

			ret = ASUSengineIO.Enable_GMC(bDeviceIndex);
			if (ret == false)
			{
				ASUSengineIO.Disable_GMC();
				functionResult = "CmdGfalse";
			}
			else
			{
				// Get_Mode stores the driver's current mode in bGMCMode, which also makes later
				// Enable_GMC calls return early. The poller starts only if it isn't already
				// running.
				ASUSengineIO.GMC_Mode_SW(bDeviceIndex, false);
				Get_Mode();
				if (!backgroundWorker1.IsBusy)
				{
					backgroundWorker1.RunWorkerAsync();
				}

				functionResult = "CmdGtrue";
			}
			return functionResult;
		}

		private void Disable_GMC()
		{
			ASUSengineIO.Disable_GMC();
			bGMCMode = GMCMode.NONE;
			// The 200 ms pause falls between the native disable and the cancellation request. The
			// poller sees the flag only at the top of its next pass, after which
			// RunWorkerCompleted disables the driver again.
			Thread.Sleep(200);
			backgroundWorker1.CancelAsync();
		}

		private void Exit_GMC()
		{
			Disable_GMC();
			// Removing a newly created delegate works because delegates compare equal by target
			// and method. Afterwards ReportProgress no longer reaches
			// backgroundWorker1_ProgressChanged.
			backgroundWorker1.ProgressChanged -= new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
		}

		private string Set_Pointer_Mode()
		{
			byte retVal = 0;
			if (bGMCMode == GMCMode.POINTER)
				return "CmdPtrue";

			// All three Set_*_Mode methods follow the same pattern: a nonzero byte only means the
			// request was taken, so success is reported only when Get_Mode reads the mode back and
			// confirms it. Pointer passes 2, Motion 1 and Tilt 3.
			retVal = ASUSengineIO.Set_GMC_Mode(bDeviceIndex, 2);
			if (retVal != 0)
			{
				Get_Mode();
				if (bGMCMode == GMCMode.POINTER)
					return "CmdPtrue";
				else 
					return "CmdPfalse";
			}
			else
			{
				return "CmdPfalse";
			}
		}

		private string Set_Motion_Mode()
		{
			byte retVal = 0;
			if (bGMCMode == GMCMode.MOTION)
				return "CmdMtrue";

			retVal = ASUSengineIO.Set_GMC_Mode(bDeviceIndex, 1);
			if (retVal != 0)
			{
				Get_Mode();
				if (bGMCMode == GMCMode.MOTION)
					return "CmdMtrue";
				else 
					return "CmdMfalse";
			}
			else
			{
				return "CmdMfalse";
			}

		}

		private string Set_Tilt_Mode()
		{
			byte retVal = 0;
			if (bGMCMode == GMCMode.TILT)
				return "CmdTtrue";

			retVal = ASUSengineIO.Set_GMC_Mode(bDeviceIndex, 3);
			if (retVal != 0)
			{
				Get_Mode();
				if (bGMCMode == GMCMode.TILT)
					return "CmdTtrue";
				else 
					return "CmdTfalse";
			}
			else
			{
				return "CmdTfalse";
			}
		}

		private string Get_Mode()
		{
			string functionResult = "Modegtfail";
			byte bTmp = 0;
			// Code 1 maps to MOTION, 2 to POINTER and 4 to TILT. Any other code on a successful
			// call leaves bGMCMode unchanged and still returns "Modegtfail".
			bool ret = ASUSengineIO.Get_GMC_Mode(bDeviceIndex, ref bTmp);
			if (ret)
			{
				if (bTmp == 1)
				{
					functionResult = "ModeMotion";
					bGMCMode = GMCMode.MOTION;
				}
				else if (bTmp == 2)
				{
					functionResult = "ModePoint0";
					bGMCMode = GMCMode.POINTER;
				}
				else if (bTmp == 4)
				{
					bGMCMode = GMCMode.TILT;
					functionResult = "ModeisTilt";
				}
			}
			else
			{
				bGMCMode = GMCMode.NONE;
				functionResult = "Modegtfail";
			}

			return functionResult;
		}

		private string Check_Binding()
		{
			string functionResult = "ckbdfail";
			byte STBindingNumber = 0;

			bool ret1 = ASUSengineIO.GMC_Check_Bind(bDeviceIndex, ref STBindingNumber);
			
			if (ret1)
			{
                // The binding number becomes two uppercase hex digits, so 10 gives "ckbd0x0A".
                functionResult = string.Format("ckbd0x{0:X2}", STBindingNumber);
			}
			else
			{
				functionResult = "ckbdfail";
			}
			return functionResult;
		}

		private string Check_Battery(bool bMS)
		{
			string functionResult = "";
			byte battery = 0;
			bool ret = ASUSengineIO.Get_GMC_Status(bDeviceIndex, bMS, ref battery);
			if( ret)
			{
				// bMS is passed to the driver and also picks the prefix, so a battery byte of 255
				// formats as "CKBTMSFF" or "CKBTSLFF".
				functionResult = bMS ?
                    string.Format("CKBTMS{0:X2}", battery) :
                    string.Format("CKBTSL{0:X2}", battery);
			}
			else
			{
				functionResult = "CKBTfail";
			}
			return functionResult;
		}

		private string CheckCPU()
		{
			string sCPU = string.Empty;
			// Reads the first processor's name and its "~MHz" clock value from the registry.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
			string sProcessorName = rk.GetValue("ProcessorNameString").ToString();
			int _iMHz = Convert.ToInt32(rk.GetValue("~MHz"));

			// The result is low when the name contains either of the first two substrings, or the
			// third together with a clock of at most 1600 MHz. So 1600 gives "CKCPlow" and 1601
			// gives "CKCPhigh".
			if (sProcessorName.IndexOf("Atom") > 0 || sProcessorName.IndexOf("Celeron") > 0)
			{
				sCPU = "CKCPlow";
			}
			else if (sProcessorName.IndexOf("Pentium") > 0 && _iMHz <= 1600)
			{
				sCPU = "CKCPlow";
			}
			else
			{
				sCPU = "CKCPhigh";
			}
			
			return sCPU;
		}

		/// <summary>
		/// Polls the driver about every 20 ms until cancelled. ReportProgress hands each new sample
		/// to the ProgressChanged handler, and polling waits until the handler has sent it on.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			byte ret;
			GMCData = new ASUSengineIO.DIJOYSTATE2();

			while (true)
			{
				if (backgroundWorker1.CancellationPending == true)
				{
					e.Cancel = true;
					break;
				}
				else
				{
					ret = ASUSengineIO.Get_GMCData(bDeviceIndex, ref GMCData, ref GMCAction1, ref GMCAction2);
					// The sleep follows every driver call, whether or not it returned data, and so
					// sets the roughly 20 ms polling interval.
					Thread.Sleep(20);
					if (ret != 0)
					{
						// report progress changed
						backgroundWorker1.ReportProgress(0);
						// Waiting here stops the next Get_GMCData from overwriting GMCData or the
						// action words while the handler is still reading them.
						sampleShown.WaitOne();
					}
				}
			}
		}

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			Display_RawData();
			Display_Button();
			// The Set comes after both display calls, so the poller resumes only once this sample
			// has been fully read.
			sampleShown.Set();
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs after the poller exits on cancellation, disabling the driver and clearing the
			// mode again after Disable_GMC.
			ASUSengineIO.Disable_GMC();
			bGMCMode = GMCMode.NONE;
		}

		private void Display_RawData()
		{
			if (bGMCMode == GMCMode.TILT)
			{
                // Each axis is cast to byte, which keeps its low 8 bits, and padded to three
                // digits, with Y first. So lY 12 and lX 200 give "MSXY012200".
                sendMessage(string.Format("MSXY{0:000}{1:000}", (byte)GMCData.lY, (byte)GMCData.lX));
			}
			// The low 16 bits pick the gesture prefix and the high 16 bits are printed with at
			// least two digits, so 0x00030002 becomes "MSLF03". Code 0, or any code above 5, sends
			// nothing.
			if ((GMCAction1 & 0x0000FFFF) == 0x0001)
			{
				sendMessage(string.Format("MSRT{0:00}", (GMCAction1 >> 16)));
			}
			else if ((GMCAction1 & 0x0000FFFF) == 0x0002)
			{
				sendMessage(string.Format("MSLF{0:00}", (GMCAction1 >> 16)));
			}
			else if ((GMCAction1 & 0x0000FFFF) == 0x0003)
			{
				sendMessage(string.Format("MSUP{0:00}", (GMCAction1 >> 16)));
			}
			else if ((GMCAction1 & 0x0000FFFF) == 0x0004)
			{
				sendMessage(string.Format("MSDN{0:00}", (GMCAction1 >> 16)));
			}
			else if ((GMCAction1 & 0x0000FFFF) == 0x0005)
			{
				sendMessage(string.Format("MSFR{0:00}", (GMCAction1 >> 16)));
			}
		}

		private void Display_Button()
		{
			string strtmp = "";
			// Scans the first 20 of the 128 button bytes, and only a byte of exactly 0x80 counts
			// as pressed.
			for (int i = 0; i < 20; i++)
			{
				if (GMCData.rgbButtons[i] == 0x80)
				{
					// Indexes 0 to 10 become Butn01 to Butn11 and index 18 becomes Butn00. Other
					// pressed buttons are skipped, and each reported button sends its own message.
					if (i <= 10)
					{
						strtmp = string.Format("Butn{0:00}", (i + 1));
					}
					else if(i == 18)
					{
						strtmp = "Butn00";
					}
					else
						continue;

					sendMessage(strtmp);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EeePlay));
			this.axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();
			((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).BeginInit();
			this.SuspendLayout();
			// 
			// axShockwaveFlash1
			// 
			this.axShockwaveFlash1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.axShockwaveFlash1.Enabled = true;
			this.axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
			this.axShockwaveFlash1.Name = "axShockwaveFlash1";
			this.axShockwaveFlash1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash1.OcxState")));
			this.axShockwaveFlash1.Size = new System.Drawing.Size(1024, 600);
			this.axShockwaveFlash1.TabIndex = 0;
			// 
			// EeePlay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1024, 600);
			this.Controls.Add(this.axShockwaveFlash1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "EeePlay";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "EeePlay";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.EeePlay_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.EeePlay_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
			this.ResumeLayout(false);
		}

		private object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
		{
			try
			{
                // isReady and setSWFIsReady are answered synchronously. Every other name goes to
                // backgroundWorker2, and it is dropped if that worker is still busy with an
                // earlier command.
                if (e.FunctionCall.FunctionName == "isReady")
                {
                    return this.isReady();
                }
                else if (e.FunctionCall.FunctionName == "setSWFIsReady")
				{
					this.setSWFIsReady();
					return null;
				}
                else if (!backgroundWorker2.IsBusy)
				{
					backgroundWorker2.RunWorkerAsync(e.FunctionCall.FunctionName);
				}

				// Commands run in the background return null here, and their result reaches the
				// movie later through sendMessage.
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
		{
			string args = "";
			// CmdDisableGMC and any unmatched name leave args empty, so an empty message is still
			// sent when the worker completes.
			switch ((string)e.Argument)
			{
				case "CmdCheckDongel": // cmd specifically to check dongle
					args = Check_Dongle();
					break;
				case "CmdEnableGMC":
					// Check_Dongle runs first so that bDeviceIndex is no longer the 2 that makes
					// Enable_GMC refuse.
					Check_Dongle();
					args = Enable_GMC();
					break;
				case "CmdDisableGMC":
					Disable_GMC();
					break;
				case "CmdSetPointer":
					Check_Dongle();
					// Enable_GMC's result is discarded here, and only the pointer-mode result is
					// reported.
					Enable_GMC();
					args = Set_Pointer_Mode();
					break;
                case "CmdSetMotion":
					args = Set_Motion_Mode();
					break;
                case "CmdSetTilt":
					args = Set_Tilt_Mode();
					break;
				case "CmdGetMode":
					args = Get_Mode();
					break;
				case "CmdCheckBinding":
					args = Check_Binding();
					break;
				case "CmdMasterBattery":
					args = Check_Battery(true);
					break;
				case "CmdSlaveBattery":
					args = Check_Battery(false);
					break;
				case "CmdCheckCPU":
					args = CheckCPU();
					break;
				case "CmdExit":
					Exit_GMC();
					// appExit makes the completion handler quit the application after this
					// command's message has been sent.
					appExit = true;
					break;
			}
			e.Result = args;
		}

		private void backgroundWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs when the command finishes and sends its status string to the movie. The
			// application then exits if CmdExit set appExit.
			sendMessage(e.Result.ToString());
			if (appExit) 
			{
				Application.Exit();
			}
		}

		private bool isReady()
		{
			return appReady;
		}

		private void setSWFIsReady()
		{
			swfReady = true;
		}

        bool appReady = false, swfReady = false, appExit = false;
		private void sendMessage(string message)
		{
			// Messages sent before the movie calls setSWFIsReady are discarded rather than queued,
			// and a COMException from the Flash call is ignored.
			if (swfReady) 
			{
				try 
				{
					proxy.Call("newMessage", new object[]{message});
				} 
				catch (COMException) 
				{
					return;
				}
			}
		}
	}
}
