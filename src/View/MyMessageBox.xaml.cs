/*
 * Small owned popup that shows either a file's lock reason or a plain error string, then closes
 * itself two seconds after its content first renders. The owner is the passed window or, when none
 * is passed, the application's main window. Closing happens on a thread-pool timer that marshals
 * back to the UI thread, and the popup then removes itself from MainWindow.MyMessageList.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using valrarex.Models;

namespace valrarex.View
{
    /// <summary>
    /// MyMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MyMessageBox : Window
    {
        //文件属性
        Models.File_Info_Model FIM = null;
        //错误信息
        string message = null;

        /// <summary>
        /// 自定义消息window
        /// </summary>
        /// <param name="FIM">存在文件属性 则为文件锁定信息</param>
        /// <param name="message">错误字符串信息</param>
        public MyMessageBox(File_Info_Model FIM = null, string message = null, Window window = null)
        {
            if (window == null)
            {
                Owner = Application.Current.MainWindow;
            }
            else
            {
                Owner = window;
            }
            InitializeComponent();
            // A null message selects the file-lock message, so FIM must then be non-null or reading
            // Lock_Reason throws.
            if (message == null)
            {
                this.FIM = FIM;
                MainPageMessPopTxt.Text = FIM.Lock_Reason;
            }
            else
            {
                this.message = message;
                MainPageMessPopTxt.Text = this.message;
            }
        }

        /// <summary>
        /// 窗口初始化完成后开始计时，2秒后关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            //System.Timers.Timer是多线程的计时器，不会堵塞
            System.Timers.Timer closeTimer = new System.Timers.Timer(2000);
            // Elapsed fires on a thread-pool thread, so both steps go through Dispatcher.Invoke;
            // Close runs before the list removal.
            closeTimer.Elapsed += (a, b) =>
            {
                try
                {
                    //由于他是另外一个线程线所以要执行UI线程里面的方法或事件
                    Dispatcher.Invoke(new Action(() => Close()));
                    //从主窗口的消息列表中移除
                    Dispatcher.Invoke(new Action(() => (Application.Current.MainWindow as MainWindow).MyMessageList.Remove(this)));
                }
                catch (Exception ex)
                {
                    //无弹窗信息通知的sui视图
                }
                // Stopping and disposing after the first tick makes the timer fire once, even when
                // either Invoke throws and the exception is swallowed above.
                closeTimer.Stop();
                closeTimer.Close();
            };
            closeTimer.Start();
        }
    }
}
