/*
 * Keeps the device awake during downloads by resetting the system idle timer every 30 seconds from
 * a timer thread. Once Downloads.Instance reports no active download, the callback disposes its
 * own timer, and normal sleep resumes.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using EltaDor.SmoothYoutubeDownloader.Pages;

namespace EltaDor.SmoothYoutubeDownloader {
    public class KeepAlive {
        private const int Period = 30000;

        private static System.Threading.Timer preventSleepTimer;

        [DllImport("CoreDll.dll")]
        private static extern void SystemIdleTimerReset();

        public static void DisableDeviceSleep() {
            disposeTimer();
            preventSleepTimer = new System.Threading.Timer(PokeDeviceToKeepAwake, null, 0, Period);
        }

        public static void EnableDeviceSleep() {
            disposeTimer();
        }
        private static void disposeTimer() { 
            try {
                // On the first call the timer is still null; the resulting exception is swallowed.
                preventSleepTimer.Dispose(); 
                preventSleepTimer = null; 
            } catch {}
        }

        private static void PokeDeviceToKeepAwake(object extra) {
            try {
                if (Downloads.Instance.IsDownloading)
                    SystemIdleTimerReset();
                else
                    EnableDeviceSleep();
            } catch {
            }
        }
    }
}
