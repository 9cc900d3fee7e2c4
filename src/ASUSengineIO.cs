/*
 * Declares the native entry points of the GMC engine DLL and two structures whose memory layout
 * must match it field for field. The EeePlay form counts devices, enables one device by index,
 * then polls Get_GMCData for a DIJOYSTATE2 sample plus two action words. The mode, binding and
 * battery calls take the same device index. Boolean results use the default interop marshalling as
 * a 4-byte Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace EeePlay
{
	class ASUSengineIO
	{
		/// <summary>
		/// Field order and types follow DirectInput's DIJOYSTATE2: position axes, two sliders, four
		/// POV values and 128 button bytes, then velocity, acceleration and force groups. A struct
		/// lays out sequentially by default, so reordering or resizing any field shifts everything
		/// after it in the native buffer.
		/// </summary>
		internal struct DIJOYSTATE2
		{
			internal Int32 lX;
			internal Int32 lY;
			internal Int32 lZ;
			internal Int32 lRx;
			internal Int32 lRy;
			internal Int32 lRz;
			/// <summary>
			/// ByValArray with SizeConst embeds a fixed-length array inline. The marshaller copies
			/// exactly that many elements, so each count must match the native definition.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			internal Int32[] rglSlider;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			internal UInt32[] rgdwPOV;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
			internal Byte[] rgbButtons;
			internal Int32 lVX;
			internal Int32 lVY;
			internal Int32 lVZ;
			internal Int32 lVRx;
			internal Int32 lVRy;
			internal Int32 lVRz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			internal Int32[] rglVSlider;
			internal Int32 lAX;
			internal Int32 lAY;
			internal Int32 lAZ;
			internal Int32 lARx;
			internal Int32 lARy;
			internal Int32 lARz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			internal Int32[] rglASlider;
			internal Int32 lFX;
			internal Int32 lFY;
			internal Int32 lFZ;
			internal Int32 lFRx;
			internal Int32 lFRy;
			internal Int32 lFRz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			internal Int32[] rglFSlider;
		};

		/// <summary>
		/// Timestamped input event with byte-sized axes, 20 button bytes and two motion words,
		/// returned through Get_GMCPendingData's out parameter.
		/// </summary>
		internal struct GMC_INPUTEVENT
		{
			internal UInt32 dwTimeStamp;
			internal Byte lX;
			internal Byte lY;
			internal UInt16 lVRx;
			internal UInt16 lVRz;
			internal Byte lAMX;
			internal Byte lAMY;
			internal Byte lAMZ;
			internal Byte lASx;
			internal Byte lASy;
			internal Byte lASz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			internal Byte[] rgbButtons;
			internal UInt32 dwMotion1;
			internal UInt32 dwMotion2;
		};

		/////////////////////////////////////
		///////ASUSengine.dll
		///////////////////////////////////
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Enable_GMC(Byte DeviceIndex);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Disable_GMC();
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Get_Joystick_Count(ref Byte DeviceCount);
		/// <summary>
		/// Returns a byte rather than a BOOL. The form's polling loop treats any nonzero value as a
		/// fresh sample and then reads pData together with pAction1 and pAction2.
		/// </summary>
		[DllImport("ASUSengine.dll")]
		internal static extern Byte Get_GMCData(Byte DeviceIndex, ref DIJOYSTATE2 pData, ref uint pAction1, ref uint pAction2);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Get_Dll_Version(ref int iMajorVersion, ref int iMinorVersion, ref int iBuildNumber);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Get_GMCPendingData(Byte DeviceIndex, out GMC_INPUTEVENT pData, ref UInt16 pwInput);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Get_GMC_Mode(Byte DeviceIndex, ref Byte Mode);
		[DllImport("ASUSengine.dll")]
		internal static extern Byte Set_GMC_Mode(Byte DeviceIndex, Byte Mode);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Get_GMC_Status(Byte DeviceIndex, Boolean bMS, ref Byte Battery);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Set_GMC_Default_Motion(Byte DeviceIndex, ref UInt16 pMode1, ref UInt16 pMode2);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean GMC_Mode_SW(Byte DeviceIndex, Boolean Enable);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean GMC_Check_Bind(Byte DeviceIndex, ref Byte Number);
		[DllImport("ASUSengine.dll")]
		internal static extern Boolean Get_GMC_MouseCoords(Byte DeviceIndex, ref int x, ref int y);

		[DllImport("ASUSengine.dll")]
		internal static extern Boolean GMC_Turbo_Disable(Byte DeviceIndex, Boolean Enable);
	}
}
