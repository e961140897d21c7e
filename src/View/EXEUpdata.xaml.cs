/*
 * Downloads an updater from the given URL into the updata folder under the startup path on a
 * background task, reporting progress through a Load_File_Model bound to the progress bar, then
 * starts it and shuts the application down; on failure the user chooses retry or close.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using valrarex.Models;

namespace valrarex.View
{
    /// <summary>
    /// EXEUpdata.xaml 的交互逻辑
    /// </summary>
    public partial class EXEUpdata : Window
    {
        Load_File_Model LFM = new Load_File_Model();
        public EXEUpdata(string url)
        {
            LFM.File_Url = url;
            InitializeComponent();
            UPPB.DataContext = LFM;
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Started after rendering so the window shows while the download runs off the UI
            // thread.
            new Task(() => DownloadUpdater()).Start();
        }
        public void DownloadUpdater()
        {
            try
            {
                System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\updata");
                LFM.Local_Address = System.Windows.Forms.Application.StartupPath + "\\updata\\updata.exe";
                using (System.IO.FileStream fs = new System.IO.FileStream(LFM.Local_Address, System.IO.FileMode.Create))
                {
                    System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(LFM.File_Url);//获得更新程序内容
                    // The content length sets the progress total; File_Size_Now then tracks bytes
                    // written.
                    LFM.File_Size = request.GetResponse().ContentLength;
                    LFM.File_Size_Now = 0;
                    using (System.Net.HttpWebResponse res = request.GetResponse() as System.Net.HttpWebResponse)
                    {
                        System.IO.Stream responseStream = res.GetResponseStream();
                        byte[] buffer = new byte[512];
                        int readNum = responseStream.Read(buffer, 0, buffer.Length);
                        while (readNum > 0)
                        {
                            fs.Write(buffer, 0, readNum);
                            readNum = responseStream.Read(buffer, 0, buffer.Length);
                            // Updated from the file position after each write, so progress
                            // reflects bytes already on disk.
                            LFM.File_Size_Now = fs.Position;
                        }
                        fs.Close();
                        responseStream.Close();
                    }
                }
                System.Diagnostics.Process.Start(LFM.Local_Address);
                // Marshalled to the UI thread because this runs on a pool task.
                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
            }
            catch (Exception)
            {
                // OK retries the whole download recursively; cancel closes the window on the UI
                // thread.
                if (MessageBox.Show("下载更新程序出错，是否重试？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                { DownloadUpdater(); }
                else
                { Application.Current.Dispatcher.Invoke(() => Close()); }
            }
        }
    }
}
