/*
 * Puts the application in the Windows notification area and routes its clicks and menu back to the
 * WPF main window. A click or double-click makes the window visible; a click also restores it from
 * minimized and activates it. The exit item asks for confirmation when transfers are pending, then
 * logs out and ends the process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using valrarex.Serves;

namespace valrarex.Models
{
    public class RECnotifyIcon
    {
        /// <summary>
        /// Static, so each new instance replaces the icon that Close disposes. Close needs an
        /// instance to have been constructed first, or the field is still null.
        /// </summary>
        private static NotifyIcon notifyIcon;

        public RECnotifyIcon()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Text = "valrarex";
            notifyIcon.Visible = true;
            notifyIcon.ContextMenu = new ContextMenu();
            notifyIcon.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

            // Handlers run in the order attached, so the window is shown and un-minimized before
            // it is activated.
            notifyIcon.Click += new EventHandler(NotifyIcon_ClickRestore);
            notifyIcon.Click += new EventHandler(NotifyIcon_Click);
            notifyIcon.DoubleClick += new EventHandler(NotifyIcon_DoubleClick);

            MenuItem openItem = new MenuItem("打开");
            openItem.Click += new EventHandler(OpenItem_Click);
            MenuItem exitItem = new MenuItem("退出");
            exitItem.Click += new EventHandler(ExitItem_Click);

            MenuItem[] menuItems = { openItem, exitItem };
            // Replaces the empty menu assigned above with one holding the two items.
            notifyIcon.ContextMenu = new ContextMenu(menuItems);
        }

        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Activate();
        }

        public static void Close()
        {
            notifyIcon.Dispose();
        }

        private void ExitItem_Click(object sender, EventArgs e)
        {
            // Only non-null entries count, so lists holding nothing but null slots do not trigger
            // the prompt.
            var uplist = System.Linq.Enumerable.Where<Load_File_Model>(View.LoadPage.UpLoadRun_List, lfm => lfm != null);
            var downlist = System.Linq.Enumerable.Where<Load_File_Model>(View.LoadPage.DownLoadRun_List, lfm => lfm != null);
            if (System.Linq.Enumerable.Count(uplist) > 0 ||
                System.Linq.Enumerable.Count(downlist) > 0)
            {
                if (System.Windows.MessageBox.Show("有传输任务进行中，确定要退出吗？", "提示", System.Windows.MessageBoxButton.OKCancel) !=
                        System.Windows.MessageBoxResult.OK)
                {
                    return;
                }
            }
            // Logout and exit happen only when CloseProgre returns true; otherwise the app keeps
            // running even after the user confirmed.
            if (MainWindow.CloseProgre("关闭"))
            {
                ServeCloud.Logout();
                System.Environment.Exit(0);
            }
        }

        private void OpenItem_Click(object sender, EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;
        }

        private void NotifyIcon_ClickRestore(object sender, EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;
            if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
            }
        }
    }
}
