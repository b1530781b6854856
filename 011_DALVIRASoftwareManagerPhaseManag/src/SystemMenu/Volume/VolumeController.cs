/*
 * Clamps a requested master volume to 0–100, stores it and forwards it by platform: on Windows to
 * a native export of WinVolumeSwitch.dll, on Linux to a console stub. GetValue returns the last
 * stored value, not a reading from the system.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection.Metadata;

namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu.Volume
{
    public class VolumeController
    {
        public string currentOS = "";
        private Int32 volValue;

        public VolumeController()
        {
   
        }

        [DllImport("WinVolumeSwitch.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool SetMasterVolume(Int32 value);

        [DllImport("WinVolumeSwitch.dll", CallingConvention = CallingConvention.StdCall)]
        static extern float GetMasterVolume();

        public bool SetValue(Int32 value)
        {

            // For example, 150 becomes 100 and -5 becomes 0 before anything is stored.
            value = value > 100 ? 100 : value;
            value = value < 0 ? 0 : value;

            // The value is stored before the platform check, so GetValue returns it even when
            // SetValue returns false on other platforms.
            volValue = value;

            // currentOS records the branch taken and stays unchanged when neither Windows nor
            // Linux matches.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                currentOS = "Windows";
                SetMasterVolume_Win(volValue);
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                currentOS = "Linux";
                SetMasterVolume_Linux(volValue);
            }
            else
            {
                return false;
            }

            return true;
        }

        public Int32 GetValue()
        {
            return volValue;
        }

        private static void SetMasterVolume_Win(Int32 value)
        {
            SetMasterVolume(value);
        }
        private static float GetMasterVolume_Win()
        {
            return GetMasterVolume();
        }

        private static void SetMasterVolume_Linux(Int32 value)
        {
            Console.WriteLine("Пока ничего");
        }
    }
}
