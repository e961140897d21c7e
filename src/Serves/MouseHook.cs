using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace valrarex.Serves
{
    /// <summary>
    /// 全局鼠标钩子：拖入文件时捕获在本窗口外也会发生的鼠标左键抬起。
    /// </summary>
    public class MouseHook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONUP = 0x0202;

        private int hHook = 0;
        // 保持委托的引用，防止被回收后钩子回调失效
        private WindowAPIServe.HookProc hookProc;

        public event MouseEventHandler MouseUpEvent;

        public void SetHook()
        {
            if (hHook != 0)
            {
                return;
            }
            hookProc = new WindowAPIServe.HookProc(HookCallback);
            IntPtr hInstance = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]);
            hHook = WindowAPIServe.SetWindowsHookEx(WH_MOUSE_LL, hookProc, hInstance, 0);
        }

        public void UnHook()
        {
            if (hHook != 0)
            {
                WindowAPIServe.UnhookWindowsHookEx(hHook);
                hHook = 0;
            }
        }

        private int HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && wParam.ToInt32() == WM_LBUTTONUP)
            {
                WindowAPIServe.MouseHookStruct mhs = (WindowAPIServe.MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(WindowAPIServe.MouseHookStruct));
                MouseUpEvent?.Invoke(this, new MouseEventArgs(MouseButtons.Left, 1, mhs.pt.x, mhs.pt.y, 0));
            }
            return WindowAPIServe.CallNextHookEx(hHook, nCode, wParam, lParam);
        }
    }
}
