/*
 * Starts the program as a single-instance application and logs unhandled exceptions to a file.
 * Main installs two crash handlers and hands control to SingleInstanceApplicationWrapper, whose
 * OnStartup runs the WPF App in the first instance. A later launch does not start a second app but
 * calls OnStartupNextInstance in the running one with its command line.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows;

namespace valrarex.Serves
{
    public class Startup
    {
        [STAThread]
        public static void Main(string[] args)
        {

            // Must come before any Windows Forms window exists. With CatchException, exceptions on
            // Forms UI threads go to Application_ThreadException, while others reach
            // CurrentDomain_UnhandledException.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            SingleInstanceApplicationWrapper wrapper = new SingleInstanceApplicationWrapper();
            wrapper.Run(args);
        }


        /// <summary>
        /// Appends one entry to the log file named MainWindow.LogName in the Rec folder: the client
        /// version followed directly by the HResult, then the message, source, target method and
        /// full text on separate lines. Any failure while logging, including a non-Exception object
        /// that leaves ex null, is swallowed after the stream is closed.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            System.IO.FileStream fs = null;
            try
            {
                Exception ex = e.ExceptionObject as Exception;
                string logFile = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\" + MainWindow.LogName;
                fs = new System.IO.FileStream(
                    logFile,
                    System.IO.FileMode.Append,
                    System.IO.FileAccess.Write);
                byte[] entry = System.Text.Encoding.UTF8.GetBytes(Models.ClientSystem.Version + ex.HResult.ToString() + "\r\n" + ex.Message + "\r\n" + ex.Source + "\r\n" + ex.TargetSite?.ToString() + "\r\n" + ex.ToString());
                fs.Write(entry, 0, entry.Length);
                fs.Close();
                fs.Dispose();

            }
            catch (Exception)
            {
                fs?.Close();
                fs?.Dispose();
            }

        }

        /// <summary>
        /// Uses the same log format as the domain handler, plus the exception's HelpLink line
        /// before the full text.
        /// </summary>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            System.IO.FileStream fs = null;
            try
            {

                string logFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)  + "\\Rec\\" + MainWindow.LogName;
                fs = new System.IO.FileStream(
                    logFile,
                    System.IO.FileMode.Append,
                    System.IO.FileAccess.Write);
                byte[] entry = System.Text.Encoding.UTF8.GetBytes(Models.ClientSystem.Version + e.Exception.HResult.ToString() + "\r\n" + e.Exception.Message + "\r\n" + e.Exception.Source + "\r\n" + e.Exception.TargetSite?.ToString() + "\r\n" +e.Exception.HelpLink + "\r\n" + e.Exception.ToString());
                fs.Write(entry, 0, entry.Length);
                fs.Close();
                fs.Dispose();

            }
            catch (Exception)
            {
                fs?.Close();
                fs?.Dispose();
            }
        }
    }
    /// <summary>
    /// 该类主要是实现应用程序的单一实例。
    /// </summary>
    public class SingleInstanceApplicationWrapper : WindowsFormsApplicationBase
    {
        public SingleInstanceApplicationWrapper()
        {
            // With this set, a second launch passes its command line to the running process and
            // exits instead of running OnStartup.
            this.IsSingleInstance = true;
        }

        /// <summary>
        /// 应用程序启动时候使用
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            // Only the first command-line argument is kept, in MainWindow.WebUri.
            if (eventArgs.CommandLine.Count > 0)
                MainWindow.WebUri = eventArgs.CommandLine[0];
            App app = new App();
            app.InitializeComponent();
            // Run blocks until the WPF app shuts down, and returning false then tells the base
            // class not to start its own main form.
            app.Run();
            return false;
        }

        /// <summary>
        /// 启动下一个应用实例时候使用
        /// </summary>
        /// <param name="eventArgs"></param>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // Does nothing while MainWindow.LG is set, so the second launch's argument is dropped
            // in that case.
            if (MainWindow.LG == null)
            {
                Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;
                // Turning Topmost on and straight off brings the window to the front without
                // leaving it always on top.
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = false;
                if (eventArgs.CommandLine.Count > 0)
                    MainWindow.LP.SL.WebDownLoadEH_Run(new object(), new valrarex.View.StartLoad.LoadEventArgs(eventArgs.CommandLine[0]));
            }
        }
    }
}
