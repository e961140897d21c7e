/*
 * Wraps Windows API calls: a network-connection check that also shows or hides an offline
 * indicator, a test of whether a file can be opened, and declarations for the Windows hook
 * functions with the structures they use.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace valrarex.Serves
{
    public class WindowAPIServe
    {
        [DllImport("winInet.dll")]
        private static extern Boolean InternetGetConnectedState(ref Int32 dwFlag, Int32 dwReserved);
        /// <summary>
        /// Flag bits that InternetGetConnectedState sets in its first argument; PingIp tests only
        /// these two.
        /// </summary>
        const int INTERNET_CONNECTION_MODEM = 1;
        const int INTERNET_CONNECTION_LAN = 2;
        /// <summary>
        /// Sequential layout keeps the fields in declared order, so the managed classes match the
        /// native structures field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class POINT
        {
            public int x;
            public int y;
        }
        [StructLayout(LayoutKind.Sequential)]
        public class MouseHookStruct
        {
            public POINT pt;
            public int hwnd;
            public int wHitTestCode;
            public int dwExtraInfo;
        }
        /// <summary>
        /// A delegate passed to SetWindowsHookEx must stay referenced as long as the hook is set,
        /// or the garbage collector may free it while Windows still calls it.
        /// </summary>
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Returns true only when the API call succeeds and the modem or LAN bit is set; for
        /// example, flags 2 return true, while flags 4, with neither bit, return false. In every
        /// case MainWindow.MP.IPNO, when MP exists, is made visible exactly when the result is
        /// false.
        /// </summary>
        public static bool PingIp()
        {
            int state = 0;
            

            if (!InternetGetConnectedState(ref state, 0))
            {
                if(MainWindow.MP!=null)
                {
                    MainWindow.MP.IPNO.Visibility = Visibility.Visible;
                }
                
                return false;
            }
            else
            {
                if ((state & INTERNET_CONNECTION_MODEM) != 0)
                {
                    
                    if (MainWindow.MP != null)
                    {
                        MainWindow.MP.IPNO.Visibility = Visibility.Collapsed;
                    }
                        
                    return true;
                }
                else if ((state & INTERNET_CONNECTION_LAN) != 0)
                {
                    
                    if (MainWindow.MP !=null)
                    {
                        MainWindow.MP.IPNO.Visibility = Visibility.Collapsed;
                    }
                        
                    return true;
                }
                else
                {
                    if (MainWindow.MP != null)
                    {
                        MainWindow.MP.IPNO.Visibility = Visibility.Visible;
                    }
                        
                    return false;
                }
            }
        }

        [DllImport("kernel32.dll")]
        public static extern int _lopen(string lpPathName, int iReadWrite);
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);
        /// <summary>
        /// Treats a failed open as the file being in use, so a missing or otherwise unopenable file
        /// also returns true. On success the handle is closed at once and false is returned.
        /// </summary>
        public static bool IsOcc(string vFileName)
        {
            IntPtr vHandle;
            // _lopen returns a 32-bit HFILE; widening it keeps -1 (HFILE_ERROR) in a 64-bit process.
            vHandle = new IntPtr(_lopen(vFileName, 0x00000042));
            if (vHandle == HFILE_ERROR)
            {
                return true;
            }
            CloseHandle(vHandle);
            return false;
        }



    }
}
