using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
///
/// PlatformType Returns the string "Pocket PC" for a Pocket PC device or "Handheld PC" for a
/// Handheld PC device. For Smartphone, returns the string "SmartPhone".
/// 
/// 
/// OemInfo Returns a three-part string containing the device manufacturer, model, and
/// platform identification. Example string: "MSFT HPC Prototype 4058".
/// 
/// </summary>

namespace InstallationMonitor.Process
{
    /// <summary>
    /// Wraps the Windows CE SystemParametersInfo call to read platform strings.
    /// </summary>
    class PlatformInfo
    {
        // Win32 constants for SystemParametersInfo that we want to obtain using P_Invoke.
        public enum SystemParametersInfoActions : uint
        {
            SPI_GETPLATFORMTYPE = 257,
            SPI_GETOEMINFO = 258
        }

        [DllImport("Coredll.dll", EntryPoint = "SystemParametersInfoW", CharSet = CharSet.Unicode)]
        private static extern int SystemParametersInfo4Strings(UInt32 uiAction, UInt32 uiParam, StringBuilder pvParam, UInt32 fWinIni);

        // Internal helper for SystemParametersInfo.
        private static String GetSystemInfoString(SystemParametersInfoActions iAction)
        {
            // Allocate a platform info string big enough to receive from SystemParametersInfo and initialize it.
            StringBuilder buffer = new StringBuilder(50);
            // The buffer holds 50 characters; the call fails and null is returned when the string
            // does not fit or the call is not supported.
            if (SystemParametersInfo4Strings((UInt32)iAction, (UInt32)buffer.Capacity, buffer, 0) == 0)
            {
                return null;
            }
            return buffer.ToString();
        }
    
        public static String GetPlatformType()
        {
            return (GetSystemInfoString(SystemParametersInfoActions.SPI_GETPLATFORMTYPE));
        }

        public static String GetOemInfo()
        {
            return (GetSystemInfoString(SystemParametersInfoActions.SPI_GETOEMINFO));
        }


        /// <summary>
        /// Cached after the first call, so the native call runs only once.
        /// </summary>
        private static Boolean? myPlatformIsWinCE = null;

        public static Boolean IsWinCE()
        {
            if (myPlatformIsWinCE == null)
            {
                String platformType = GetPlatformType();
                // Anything other than "PocketPC", null included, counts as Windows CE.
                myPlatformIsWinCE = platformType != "PocketPC";
            }

            return myPlatformIsWinCE.Value;
        }
    }
}
