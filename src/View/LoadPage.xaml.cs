/*
 * Runs the transfer-queue page: it shows upload, download, backup and finished lists, and starts
 * and retires transfers. Every LoadPage instance binds to the same static collections and run-slot
 * arrays, so they all share one set of queues. A one-second DispatcherTimer scans six upload and
 * six download slots. It passes each task whose thread has ended to LoadPage_LoadQueEvent, which
 * saves its state through LoadPageControl.LoadDataBase and moves completed tasks to the finished
 * list, and it fills free slots with waiting tasks. Button handlers only rewrite a task's State
 * string, which running transfers and the next tick act on. StartLoad raises events; the
 * web-download handler parses JSON, asks for a folder and queues a download.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using valrarex.Controls;
using valrarex.Models;
using valrarex.Serves;
using valrarex.ViewModels;

namespace valrarex.View
{
    /// <summary>
    /// LoadPage.xaml 的交互逻辑
    /// </summary>
    public partial class LoadPage : Page
    {
        /// <summary>
        /// Subscribers to its web-download and program-upload events are attached once, in the
        /// constructor, so they exist before the page is first shown.
        /// </summary>
        public StartLoad SL = new StartLoad();   //初始化触发类对象

        /// <summary>
        /// 必须先实例化 VM，绑定到 XAML 文件，否则再次实例化的时候，xaml 文件会报错。
        /// </summary>
        public LoadPageVM LPVM = new LoadPageVM();

        public static bool IPError = false;   //获取IP是否发生错误
        /// <summary>
        /// 当前等待上传的列表
        /// </summary>
        public static ObservableCollection<Load_File_Model> UpLoadList = new ObservableCollection<Load_File_Model>() { };
        /// <summary>
        /// 当前等待下载的列表
        /// </summary>
        public static ObservableCollection<Load_File_Model> DownLoadList = new ObservableCollection<Load_File_Model>() { };
        /// <summary>
        /// 已经上传或者下载完成的列表
        /// </summary>
        public static ObservableCollection<Load_File_Model> OverLoadLoadList = new ObservableCollection<Load_File_Model>() { };
        /// <summary>
        /// 正在备份或者已经备份的文件列表
        /// </summary>
        public static ObservableCollection<Load_File_Model> BackupsLoadList = new ObservableCollection<Load_File_Model>() { };
        /// <summary>
        /// Opened once, when the type is first used, and shared by every instance of the page.
        /// </summary>
        public static Configuration cf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        /// <summary>
        /// Each slot holds the task that was handed a thread, and null means the slot is free. The
        /// timer fills only the indexes below MainWindow.User.UpLoadCount, so at most six uploads
        /// run whatever that count is.
        /// </summary>
        public static Load_File_Model[] UpLoadRun_List = new Load_File_Model[6] { null, null, null, null, null, null };
        public static Load_File_Model[] DownLoadRun_List = new Load_File_Model[6] { null, null, null, null, null, null };

        /// <summary>
        /// 任务控制器，1秒检测一次
        /// </summary>
        public DispatcherTimer WorkTimer = new DispatcherTimer();

        /// <summary>
        /// Binds the static collections to the list boxes, so a second page instance shows the same
        /// items. It also starts the scheduling timer.
        /// </summary>
        public LoadPage()
        {
            InitializeComponent();

            Up_Load_ListBox.ItemsSource = UpLoadList;
            Down_Load_ListBox.ItemsSource = DownLoadList;
            Backups_Load_ListBox.ItemsSource = BackupsLoadList;
            Over_Load_ListBox.ItemsSource = OverLoadLoadList;
            DataContext = LPVM;
                                           
            // Tick runs on the UI thread, so the scheduling work and the bound collections share
            // that thread.
            WorkTimer.Interval = TimeSpan.FromSeconds(1);   //1秒检测一次
            WorkTimer.Tick += WorkTimer_Tick;
            WorkTimer.Start();
            SL.WebDownLoadEH += SL_WebDownLoadEH;                  //订阅WebDownLoad.js脚本，触发的自定义委派
            SL.ProgramUpLoadEH += SL_ProgramUpLoadEH;              //订阅 ProgramUpLoad.js脚本，触发的自定义委派
        }

        /// <summary>
        /// 文件状态改变回调事件
        /// </summary>
        public static void LoadPage_LoadQueEvent(Load_File_Model sender)
        {
            // Handles a task whose run thread has ended. Pause, network error and transfer error
            // only save the new state with "修改". "取消" writes nothing. "完成" moves the task into the
            // finished list. Any exception, including from the database call, is swallowed here.
            try
            {
                switch (sender.Progress_Type)
                {
                    case "Up_Load":
                        switch (sender.State)
                        {
                            //因为网络异常暂停任务
                            case "网络异常":
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                            //因为手动暂停任务
                            case "暂停":
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                            //因为任务传输失败暂停任务
                            case "传输错误":
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                            //因为用户删除任务取消任务
                            case "取消":
                                //什么都不操作
                                break;
                            //文件传输完成
                            case "完成":
                                //将为完成文件，添加到已完文件队列
                                sender.Display_State = "上传任务";
                                // Keeps the part after the first '/', so "3MB/10MB" becomes
                                // "10MB". A value with no '/' throws, and the outer catch then
                                // leaves the task in UpLoadList.
                                sender.File_Size_Display = sender.File_Size_Display.Split('/')[1];
                                // Invoke runs the change on the UI thread the ListBox is bound
                                // from. When called from the tick, the code is already on that
                                // thread and Invoke runs inline.
                                App.Current.Dispatcher.Invoke(new Action(() => OverLoadLoadList.Insert(0, sender)));
                                // Counts go to the page held by MainWindow.LP, because this static
                                // method has no instance of its own.
                                MainWindow.LP.LPVM.OverLoadCount = OverLoadLoadList.Count;
                                // After this change a later call with the same object falls to the
                                // default case and does nothing.
                                sender.Progress_Type = "Over_Load";
                                //将以完成文件，移出正在传输列表
                                App.Current.Dispatcher.Invoke(new Action(() => UpLoadList.Remove(sender)));
                                MainWindow.LP.LPVM.UpLoadCount = UpLoadList.Count;
                                //更新数据库中的文件记录表
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                        }
                        break;
                    case "Down_Load":
                        switch (sender.State)
                        {
                            //因为网络异常暂停任务
                            case "网络异常":
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                            //因为手动暂停任务
                            case "暂停":
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                            //因为任务传输失败暂停任务
                            case "传输错误":
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                            //因为用户删除任务取消任务
                            case "取消":
                                //什么都不操作
                                break;
                            //文件传输完成
                            case "完成":
                                //将为完成文件，添加到已完文件队列
                                sender.Display_State = "下载任务";
                                sender.File_Size_Display = sender.File_Size_Display.Split('/')[1];
                                App.Current.Dispatcher.Invoke(new Action(() => OverLoadLoadList.Insert(0, sender)));
                                MainWindow.LP.LPVM.OverLoadCount = OverLoadLoadList.Count;
                                sender.Progress_Type = "Over_Load";
                                //将以完成文件，移出正在传输列表
                                App.Current.Dispatcher.Invoke(new Action(() => DownLoadList.Remove(sender)));
                                MainWindow.LP.LPVM.DownLoadCount = DownLoadList.Count;
                                //勾选＇下载完成后自动打开文件＇
                                if (sender.OverOpen)
                                {
                                    // Opens the downloaded file with its associated program, only
                                    // when the task asked for it. A file that cannot be opened is
                                    // logged, and the record below is still updated.
                                    try
                                    {
                                        // Passing only a path lets the shell open the file with
                                        // its associated program.
                                        Process.Start(sender.Local_Address);
                                    }
                                    catch (Exception ex)
                                    {
                                        LoadPageControl.ErrorDoc(ex.GetType() + "  " + ex.Message + "  " + ex.StackTrace);
                                    }
                                }

                                //更新数据库中的文件记录表
                                LoadPageControl.LoadDataBase("修改", new List<Load_File_Model>() { sender });
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// 工作定时器事件回调方法
        /// </summary>
        private void WorkTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while slots are scanned and restarted at the end, so the next
            // tick comes one second after this work finishes.
            WorkTimer.Stop();

            #region 检测上传线程状态
            for (int i = 0; i < UpLoadRun_List.Length; i++)
            {
                //线程的状态，如果为统一任务线程，且状态为活跃着，则不进行其他操作
                if (UpLoadRun_List[i] == null || UpLoadRun_List[i].Runthread == null || !UpLoadRun_List[i].Runthread.IsAlive)
                {
                    //判断上一个任务是否已经完成
                    if (i < UpLoadRun_List.Length && UpLoadRun_List[i] != null && UpLoadRun_List[i].Runthread != null && !UpLoadRun_List[i].Runthread.IsAlive)
                    {
                        // A slot whose thread has ended is reported first and then freed, so it
                        // can take a new task in this same pass.
                        LoadPage_LoadQueEvent(UpLoadRun_List[i]);
                        UpLoadRun_List[i] = null;
                    }

                    // Limits concurrency, for example DownLoadCount 3 uses slots 0 to 2. If the
                    // count is lowered, a busy higher slot keeps running, but once freed it is not
                    // refilled.
                    if (i < MainWindow.User.UpLoadCount && UpLoadRun_List[i] == null)
                    {
                        // Scans in list order, so the earliest waiting task is started first.
                        for (int j = 0; j < UpLoadList.Count; j++)
                        {
                            //找到等待中的文件信息
                            if (UpLoadList[j].IsRunNow == 0 && UpLoadList[j].State == "等待")
                            {
                                // IsRunNow becomes non-zero before RunLoad, so no other slot picks
                                // the same task.
                                Interlocked.Increment(ref UpLoadList[j].IsRunNow);
                                UpLoadRun_List[i] = UpLoadList[j];
                                UpLoadList[j].RunLoad();
                                break;
                            }
                        }
                    }
                }
            }
            #endregion


            //检测下载和备份列表
            for (int i = 0; i < DownLoadRun_List.Length; i++)
            {
                //线程的状态，如果为统一任务线程，且状态为活跃着，则不进行其他操作
                if (DownLoadRun_List[i] == null || DownLoadRun_List[i].Runthread == null || !DownLoadRun_List[i].Runthread.IsAlive)
                {
                    //判断上一个任务是否已经完成
                    if (i < DownLoadRun_List.Length && DownLoadRun_List[i] != null && DownLoadRun_List[i].Runthread != null && !DownLoadRun_List[i].Runthread.IsAlive)
                    {
                        // A task that ended with "文件下载出错" goes back to "等待" and is not reported.
                        // Any other ending goes through LoadPage_LoadQueEvent.
                        Load_File_Model lf = DownLoadRun_List[i];
                        //如果是因为文件下载出错结束的，重新放回等待
                        if (lf.ExState == "文件下载出错")
                        {
                            lf.State = "等待";
                            lf.ExState = null;
                        }
                        else
                        {
                            LoadPage_LoadQueEvent(lf);
                        }
                        DownLoadRun_List[i] = null;
                    }

                    if (i < MainWindow.User.DownLoadCount && DownLoadRun_List[i] == null)
                    {
                        for (int j = 0; j < DownLoadList.Count; j++)
                        {
                            //找到等待中的文件信息
                            if (DownLoadList[j].IsRunNow == 0 && DownLoadList[j].State == "等待")
                            {
                                Interlocked.Increment(ref DownLoadList[j].IsRunNow);
                                DownLoadRun_List[i] = DownLoadList[j];
                                
                                //如果不是断点续传的任务，需要进行数据库的检测和Load_File_Model对象的创建
                                if (!DownLoadList[j].resume)
                                {
                                    LoadPageControl.SetLocalPath(DownLoadList[j]);
                                }

                                DownLoadList[j].RunLoad();
                                break;
                            }
                        }
                    }
                }
            }

            // 显示下载的速度
            LoadPageControl.WriteErrorLog();

            // Restarted after all slots are handled, matching the Stop at the top.
            WorkTimer.Start();

        }

        /// <summary>
        /// 传输列表选择事件回调方法
        /// </summary>
        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            // Each Uid switches both LoadTop and LoadList to the same index, from 0 to 3. An
            // unknown Uid leaves both as they are.
            ListBoxItem lbi = sender as ListBoxItem;
            switch (lbi.Uid)
            {
                case "正在上传":
                    LoadTop.SelectedIndex = 0;
                    LoadList.SelectedIndex = 0;
                    break;
                case "正在下载":
                    LoadTop.SelectedIndex = 1;
                    LoadList.SelectedIndex = 1;
                    break;
                case "备份任务":
                    LoadTop.SelectedIndex = 2;
                    LoadList.SelectedIndex = 2;
                    break;
                case "传输完成":
                    LoadTop.SelectedIndex = 3;
                    LoadList.SelectedIndex = 3;
                    break;
            }
        }

        /// <summary>
        /// 文件开始和暂停按钮点击事件回调方法
        /// </summary>
        private void Time_Out_Button_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            Load_File_Model lf = bt.DataContext as Load_File_Model;
            // Paused, errored and network-failed tasks become "等待" so the timer can pick them up.
            // Finished and cancelled tasks stay as they are. Any other state, such as waiting or
            // running, becomes "暂停".
            switch (lf.State)
            {
                //暂停
                case "暂停":
                    lf.State = "等待";
                    lf.Display_State = "等待";
                    break;
                //传输错误
                case "传输错误":
                    // For an expired upload address, clearing the chunk list and resume and saving
                    // with "传输完成" makes the retry start from the beginning instead of resuming.
                    if (lf.ExState == "上传地址已失效，请重试")
                    {
                        lf.Progress_Chunk_List.Clear();
                        lf.resume = false;
                        LoadPageControl.LoadDataBase("传输完成", new List<Load_File_Model>() { lf });
                    }
                    lf.State = "等待";
                    lf.Display_State = "等待";
                    break;
                //网络异常
                case "网络异常":
                    lf.State = "等待";
                    lf.Display_State = "等待";
                    break;
                //完成
                case "完成":
                    break;
                //取消
                case "取消":
                    break;
                default:
                    lf.State = "暂停";
                    lf.Display_State = "暂停";
                    break;
            }
        }
        /// <summary>
        /// 文件取消按钮点击事件回调方法
        /// </summary>
        private void Delete_Load_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            Load_File_Model lf = bt.DataContext as Load_File_Model;
            // The task is set to "取消" before it leaves its list, so a running transfer stops.
            lf.State = "取消";

            // The database delete runs on a background task while the item leaves the list on the
            // UI thread. The lambda captures lf.
            Task task = new Task(new Action(() => LoadPageControl.LoadDataBase("删除", new List<Load_File_Model>() { lf })));
            task.Start();

            // The list is chosen by the selected tab, not by the task's Progress_Type.
            switch (LoadTop.SelectedIndex)
            {
                case 0:
                    UpLoadList.Remove(lf);
                    LPVM.UpLoadCount = UpLoadList.Count;
                    break;
                case 1:
                    DownLoadList.Remove(lf);
                    LPVM.DownLoadCount = DownLoadList.Count;
                    break;
                case 2:
                    BackupsLoadList.Remove(lf);
                    LPVM.BackupsLoadCount = BackupsLoadList.Count;
                    break;
                case 3:
                    OverLoadLoadList.Remove(lf);
                    LPVM.OverLoadCount = OverLoadLoadList.Count;
                    break;
            }
        }

        /// <summary>
        /// 打开本地目录按钮点击事件回调方法
        /// </summary>
        private void Open_Local_File(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            string path = (bt.DataContext as Load_File_Model).Local_Address;

            // For a file, explorer opens its folder with the file selected, and the path is quoted
            // so spaces survive. For a directory, explorer just opens it. Start failures are
            // swallowed.
            if (File.Exists(path))
            {
                try
                {
                    //打开目录并选中文件文件
                    Process.Start("explorer", "/select,\"" + path + "\"");
                }
                catch (Exception)
                {
                }
            }
            else if (Directory.Exists(path))
            {
                try
                {
                    //打开目录
                    Process.Start("explorer", path);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                MessageBox.Show("文件路径不存在", "提示", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 文件列表删除按钮点击事件
        /// </summary>
        private void Delete_Button_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            Load_File_Model lf = bt.DataContext as Load_File_Model;
            // Runs synchronously, unlike the delete in Delete_Load_Click. It affects only the
            // finished list.
            LoadPageControl.LoadDataBase("删除", new List<Load_File_Model>() { lf });

            OverLoadLoadList.Remove(lf);
            LPVM.OverLoadCount = OverLoadLoadList.Count;
        }

        /// <summary>
        /// 打开单个传输成功的文件的本地路径
        /// </summary>
        private void Open_File(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            // Reads the path from the button's Tag rather than the DataContext. Passing a file
            // path to explorer opens the file with its associated program.
            string path = bt.Tag.ToString();
            if (File.Exists(path))
            {
                try
                {
                    //打开文件
                    Process.Start("explorer", path);
                }
                catch (Exception)
                {
                }
            }
            else if (Directory.Exists(path))
            {
                try
                {
                    //打开目录
                    Process.Start("explorer", path);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                MessageBox.Show("文件路径不存在", "提示", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 清除正在上传下载列表按钮事件
        /// </summary>
        private void Delete_Button_Click_All(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            ObservableCollection<Load_File_Model> queue = null;
            Load_File_Model[] runSlots = null;
            // The Tag picks the queue: "0" uploads, "1" downloads. Any other tag leaves queue null
            // and the method returns.
            switch (bt.Tag.ToString())
            {
                //清空等待上传的文件队列
                case "0":
                    queue = UpLoadList;
                    runSlots = UpLoadRun_List;
                    break;
                //清空等待下载的文件队列
                case "1":
                    queue = DownLoadList;
                    runSlots = DownLoadRun_List;
                    break;
                default:
                    break;
            }
            // An unknown Tag or an empty queue returns before any database call.
            if (queue == null || queue.Count == 0)
            {
                return;
            }
            //更新数据库中的文件记录表
            Load_File_Model lfm0 = queue[0];
            // Only the first item is passed with "清空". The whole in-memory queue is then cleared.
            LoadPageControl.LoadDataBase("清空", new List<Load_File_Model>() { lfm0 });
            queue.Clear();

            //通知「正在传输的文件」，修改传输状态为「取消」
            for (int i = 0; i < runSlots.Length; i++)
            {
                // Every occupied slot is marked "取消", including slots whose thread has already
                // ended. On the next tick the timer passes them to LoadPage_LoadQueEvent, where
                // "取消" saves nothing.
                if (runSlots[i] != null)
                {
                    runSlots[i].State = "取消";
                }
            }

            //界面的显示刷新
            switch (LoadTop.SelectedIndex)
            {
                // The count refreshed is the one for the selected tab, not the list the Tag chose.
                case 0:
                    LPVM.UpLoadCount = UpLoadList.Count;
                    break;
                case 1:
                    LPVM.DownLoadCount = DownLoadList.Count;
                    break;
            }
            
        }

        /// <summary>
        /// 全部暂停/全部继续传输队列中的文件
        /// </summary>
        private void Stop_Button_Click_All(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            // The button's Content doubles as the toggle state. "全部暂停" pauses and relabels the
            // button, and "全部开始" resumes and relabels it back.
            switch (bt.Tag.ToString())
            {
                //暂停/开始 全部上传文件
                case "0":
                    if (bt.Content.ToString() == "全部暂停")
                    {
                        bt.Content = "全部开始";
                        foreach (var item in UpLoadList)
                        {
                            // Completed, errored and cancelled tasks keep their state when
                            // pausing.
                            if (item.State != "完成" && item.State != "传输错误" && item.State != "取消")
                            {
                                item.State = "暂停";
                            }
                        }
                    }
                    else if (bt.Content.ToString() == "全部开始")
                    {
                        bt.Content = "全部暂停";
                        foreach (var item in UpLoadList)
                        {
                            // Resuming sets every task not in "执行中" to "等待", including completed,
                            // errored and cancelled ones.
                            if (item.State != "执行中")
                            {
                                item.State = "等待";
                            }
                        }
                    }
                    break;
                //暂停/开始 全部下载文件
                case "1":
                    if (bt.Content.ToString() == "全部暂停")
                    {
                        bt.Content = "全部开始";
                        foreach (var item in DownLoadList)
                        {
                            if (item.State != "完成" && item.State != "传输错误" && item.State != "取消")
                            {
                                item.State = "暂停";
                            }
                        }
                    }
                    else if (bt.Content.ToString() == "全部开始")
                    {
                        bt.Content = "全部暂停";
                        foreach (var item in DownLoadList)
                        {
                            if (item.State != "执行中")
                            {
                                item.State = "等待";
                            }
                        }
                    }
                    break;
                //暂停/开始 全部备份文件
                case "2":
                    if (bt.Content.ToString() == "全部暂停")
                    {
                        bt.Content = "全部开始";
                        foreach (var item in BackupsLoadList)
                        {
                            if (item.State != "完成" && item.State != "传输错误" && item.State != "取消")
                            {
                                item.State = "暂停";
                            }
                        }
                    }
                    else if (bt.Content.ToString() == "全部开始")
                    {
                        bt.Content = "全部暂停";
                        foreach (var item in BackupsLoadList)
                        {
                            if (item.State != "执行中")
                            {
                                item.State = "等待";
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 清空传输记录列表
        /// </summary>
        private void OverLoadDelete_Click(object sender, RoutedEventArgs e)
        {
            if (OverLoadLoadList.Count == 0)
            {
                return;
            }
            //更新数据库中的文件记录表
            Load_File_Model lfm0 = OverLoadLoadList[0];
            // The database clear runs on a background task with the first record captured, while
            // the list is emptied at once.
            var task = new Task(new Action(() => LoadPageControl.LoadDataBase("清空", new List<Load_File_Model>() { lfm0 })));
            task.Start();
            OverLoadLoadList.Clear();
            LPVM.OverLoadCount = OverLoadLoadList.Count;
        }

        #region 项目自定义的委派和相关实践源
        private void SL_ProgramUpLoadEH(object sender, StartLoad.LoadEventArgs e)
        {
        }

        private void SL_WebDownLoadEH(object sender, StartLoad.LoadEventArgs e)
        {
            List<File_Info_Model> list = new List<File_Info_Model>();
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            // The JSON is whatever follows the first comma of Uri, so "x,{...}" yields "{...}".
            // With no comma, IndexOf gives -1 and the whole string is used.
            string json = e.Uri.Substring(e.Uri.IndexOf(',') + 1);
            // Setting the limit to the payload's own length lets the serializer accept a string of
            // any size.
            javaScriptSerializer.MaxJsonLength = json.Length;
            Dictionary<string, object> dic = javaScriptSerializer.Deserialize<Dictionary<string, object>>(json);

            #region 解析json串
            File_Info_Model file_Info = new File_Info_Model();
            // A missing "number" or "name" key throws KeyNotFoundException, which this handler
            // does not catch.
            file_Info.File_ID = dic["number"].ToString();
            file_Info.DisplayIco = ServeCloud.Get_Image("folder", "");
            file_Info.Type = "folder";
            file_Info.File_Name = dic["name"].ToString();

            list.Add(file_Info);
            
            #endregion

            #region 下载写入队列
            if (list.Count > 0)
            {
                // Uses the WinForms folder dialog. If it is cancelled, nothing is queued.
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    string savePath = folderDialog.SelectedPath;
                    MainPageControl.DownLoad(list, savePath, MainPageVM.DiskType);
                }
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Publishes two events that are raised only through the two *_Run methods. LoadPage subscribes
    /// to both in its constructor.
    /// </summary>
    public class StartLoad
    {
        /// <summary>
        /// 自定义委托 WebDownLoad.js 脚本回调函数 <see cref="WebDownLoadEventHandler"/>
        /// </summary>
        public event WebDownLoadEventHandler WebDownLoadEH;
        public delegate void WebDownLoadEventHandler(object sender, LoadEventArgs e);

        /// <summary>
        /// 自定义委托 ProgramUpLoad.js 脚本回调函数 <see cref="ProgramUpLoadEventHandler"/>
        /// </summary>
        public event ProgramUpLoadEventHandler ProgramUpLoadEH;
        public delegate void ProgramUpLoadEventHandler(object sender, LoadEventArgs e);


        /// <summary>
        /// 自定义委托的传参
        /// </summary>
        public class LoadEventArgs : EventArgs
        {
            /// <summary>
            /// Holds the raw string the handlers parse. The web-download handler expects JSON after
            /// its first comma.
            /// </summary>
            public LoadEventArgs(string Uri)
            {
                this.Uri = Uri;
            }
            public string Uri { get; set; }
        }

        /// <summary>
        /// 事件触发方法-主动触发脚本1
        /// </summary>
        public void WebDownLoadEH_Run(object sender, LoadEventArgs e)
        {
            // Raising the event with no subscriber throws NullReferenceException, because the
            // event field is still null.
            this.WebDownLoadEH(sender, e);
        }

        /// <summary>
        /// 事件触发方法-主动触发脚本2
        /// </summary>
        public void ProgramUpLoadEH_Run(object sender, LoadEventArgs e)
        {
            this.ProgramUpLoadEH(sender, e);
        }
    }

}
