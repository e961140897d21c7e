/*
 * Main window of a desktop cloud-drive client, covering start-up, shutdown and a background log
 * upload. The constructor blocks on a login dialog, then loads user and service settings, builds
 * the explorer and transfer pages, restores saved transfers from the local database and starts a
 * timer that refreshes the login token. Closing the window only hides it; logging out or exiting
 * pauses every transfer and waits for the run slots to drain before the app restarts or ends.
 * Shortly after the first render, the log file named by LogName is hashed in chunks, registered
 * with the server, uploaded chunk by chunk and then replaced by a new name. Much of the state is
 * held in static fields, so UserInfo must run before GetDBLoad, and GetDBLoad must set LogName
 * before the log timer fires.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using valrarex.Models;
using valrarex.Serves;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Data;
using valrarex.Controls;
using valrarex.View;
using valrarex.ViewModels;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.IO;

namespace valrarex
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the login dialog only while the constructor runs; it is set back to null once
        /// login succeeds.
        /// </summary>
        public static valrarex.View.Login LG;
        public static valrarex.View.LoadPage LP;
        public static valrarex.View.Setting set;
        public static valrarex.Serves.ServeHttp ServeHttp;
        /// <summary>
        /// Captured from the UI thread at the end of the constructor, and null until then.
        /// </summary>
        public static SynchronizationContext mainThreadSynContext;
        public static valrarex.View.MainPage MP;
        /// <summary>
        /// Name of the log file under AppData\Rec. GetDBLoad reads it from or creates it in the
        /// LogName table, and Log_Up_Load_Run replaces it after a successful upload.
        /// </summary>
        public static string LogName = null;
        /// <summary>
        /// When non-null at first render, Window_ContentRendered passes it to the load page's
        /// web-download handler.
        /// </summary>
        public static string WebUri = null;
        /// <summary>
        /// When non-null at first render, Window_ContentRendered passes it to the load page's
        /// program-upload handler.
        /// </summary>
        public static string ProgramUri = null;
        /// <summary>
        /// Shared user model. This file reads User_Number, Expires and Storage from it, and
        /// UserInfo fills in the space totals.
        /// </summary>
        public static UserModel User = new UserModel();
        public static ClientSystem ClientS = new ClientSystem();
        public static MainVM MVM = new MainVM();
        public static int errint = 0;
        #region 右侧列表导航
        /// <summary>
        /// While true, the next Selected event on the cloud or backup item only resets the flag, so
        /// that item is selected without switching tabs or opening a folder.
        /// </summary>
        public static bool MWTopSel = false;
        #endregion
        #region 窗口内方法
        /// <summary>
        /// 窗口初始化方法
        /// </summary>
        public MainWindow()
        {
            // Raises the per-host connection limit for HttpWebRequest traffic (default 2 in
            // desktop .NET Framework apps), so parallel chunk transfers are not queued behind each
            // other.
            System.Net.ServicePointManager.DefaultConnectionLimit = 20;
            // The local database is created before the login dialog and before GetDBLoad reads the
            // Progress, Progress_Chunks and LogName tables.
            valrarex.Serves.ServeDataBase.CreateDB();
            ServeHttp = new valrarex.Serves.ServeHttp();
                LG = new Login();
            // ShowDialog blocks until the dialog closes. A result of "关闭" means it was closed
            // without logging in, and Environment.Exit ends the process at once.
            LG.ShowDialog();
            if (LG.result == "关闭")
            {
                System.Environment.Exit(0);
                return;
            }
            // Stops the dialog's auto-login timer before the reference is dropped, so it cannot
            // fire after login.
            LG.autoLoginTimer.Close();
            LG = null;
            // Runs before any page exists. It needs the session from the login and sets
            // ClientSystem.Chunk_Size, which GetHash and Log_Up_Load_Run use for chunk offsets.
            UserInfo();
            InitializeComponent();
            // The pages are created after InitializeComponent, because they are hosted in frames
            // placed into the named Explorer_Content and Load_Content controls.
            LP = new LoadPage();
            MP = new MainPage();
            this.DataContext = MVM;
            Explorer_Content.Content = new Frame()
            {
                Content = MP
            };
            Load_Content.Content = new Frame()
            {
                Content = LP
            };
            UserGrid.DataContext = User;
            MainTopUName.Content = User.Name;
            UserBorder.DataContext = User;
            // The instance is kept only locally; shutdown goes through the static
            // RECnotifyIcon.Close in CloseProgre.
            RECnotifyIcon notifyIcon = new RECnotifyIcon();
            // Timer.Interval is in milliseconds, so Expires is used as a millisecond count; for
            // example, 3600000 makes the first refresh fire after one hour. A value of zero or
            // less makes the Interval setter throw.
            UserTime.Interval = Convert.ToDouble(User.Expires);
            UserTime.Elapsed += UserTime_Elapsed;
            UserTime.Start();
            // Runs after LP exists and User_Number is known, because it filters saved transfers by
            // user and adds them to the load lists.
            GetDBLoad();

            // Only hooked here. MainWindow_MouseMove starts and stops this timer.
            UserPanelTimer.Elapsed += UserPanelTimer_Elapsed;
            MyMessageList.CollectionChanged += MyMessageList_CollectionChanged;

            mainThreadSynContext = SynchronizationContext.Current;
        }
        #region 方法

        /// <summary>
        /// 获取登录用户信息及服务配置
        /// </summary>
        public void UserInfo()
        {
            // If the first call fails, the error is shown and the service call is skipped, so the
            // space totals and Chunk_Size keep their earlier values.
            ServeRespone UserRT = ServeCloud.GerUserDetails();
            if (UserRT.Status_Code != "200")
            {
                valrarex.Serves.ServeCloud.ExceptionMessage(UserRT, null);
                return;
            }
            // Entity is expected to be a dictionary. A missing key throws KeyNotFoundException out
            // of the constructor.
            User.total_Space = Convert.ToDecimal((UserRT.Entity as Dictionary<string, object>)["total_space"]);
            User.used_Space = Convert.ToDecimal((UserRT.Entity as Dictionary<string, object>)["used_space"]);
            ServeRespone ServiceRT = ServeCloud.ServiceDetails();
            if (ServiceRT.Status_Code != "200")
            {
                valrarex.Serves.ServeCloud.ExceptionMessage(ServiceRT, null);
                return;
            }
            // Chunk_Size is static and read by GetHash and Log_Up_Load_Run. With 4194304, for
            // example, a 10 MB log splits into chunks at offsets 0, 4 MB and 8 MB.
            ClientSystem.Chunk_Size = Convert.ToInt64((ServiceRT.Entity as Dictionary<string, object>)["chunk_size"]);
        }

        /// <summary>
        /// Topmost窗口事件
        /// </summary>
        public ObservableCollection<MyMessageBox> MyMessageList = new ObservableCollection<MyMessageBox>();
        /// <summary>
        /// Treats MyMessageList as a queue in which only the head is shown. When an Add leaves
        /// exactly one item, that item is shown; when more are queued, an earlier one is already
        /// visible and the new one waits. After a Remove, the new head is shown, so boxes appear
        /// one at a time in insertion order.
        /// </summary>
        private void MyMessageList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<MyMessageBox> MessageList = sender as ObservableCollection<MyMessageBox>;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (MessageList.Count == 1)
                    {
                        MessageList[0].Show();
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (MessageList.Count > 0)
                        MessageList[0].Show();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 刷新登录token
        /// </summary>
        System.Timers.Timer UserTime = new System.Timers.Timer();
        /// <summary>
        /// Elapsed runs on a thread-pool thread. Stopping first keeps the timer from firing again
        /// while the synchronous refresh call is still running.
        /// </summary>
        private void UserTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            UserTime.Stop();
            ServeRespone RefreshRT = ServeHttp.TokenRefresh();
            if (RefreshRT.Status_Code != "200")
            {
                // Status_Code is a string, so this matches any code text containing "401". That
                // case shows the error and leaves the timer stopped; any other failure restarts it
                // with the old interval to try again.
                if (RefreshRT.Status_Code.Contains("401"))
                {
                    valrarex.Serves.ServeCloud.ExceptionMessage(RefreshRT, null);
                }
                else
                    UserTime.Start();
                return;
            }
            // Re-reads User.Expires, so any value changed since the last start takes effect for
            // the next refresh.
            UserTime.Interval = Convert.ToDouble(User.Expires);
            UserTime.Start();
        }
        #endregion
        #endregion
        #region 顶部按钮
        #region 窗体拖动

        /// <summary>
        /// 窗体位置左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximize using the same maxState as the maximize button. A
            // single press drags only while the window is not maximized.
            if (e.ClickCount == 2)
            {
                if (maxState == 0)
                {
                    this.WindowState = WindowState.Maximized;
                    maxState = 1;
                }
                else
                {
                    this.WindowState = WindowState.Normal;
                    maxState = 0;
                }
            }
            else
            {
                // maxState 1 means maximized, and in that state a press does not drag the window.
                if (maxState != 1)
                {
                    this.DragMove();
                }
            }
        }
        #endregion

        #region --最小化，最大化，关闭--
        /// <summary>
        /// 关闭窗口事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing only hides the window through MyClose; the process keeps running.
            MyClose();
        }

        /// <summary>
        /// 最大化窗口事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max_Button_Click(object sender, RoutedEventArgs e)
        {
            // maxState is this window's own record of the maximized state. MyClose also resets it
            // to 0 together with WindowState.Normal, so the two stay in step.
            if (maxState == 0)
            {
                this.WindowState = WindowState.Maximized;
                maxState = 1;
            }
            else
            {
                this.WindowState = WindowState.Normal;
                maxState = 0;
            }
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Min_Button_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing leaves maxState unchanged, so a restored window still matches the value
            // the maximize button toggles on.
            this.WindowState = WindowState.Minimized;
        }
        #endregion
        #endregion
        #region 左侧列表
        #region 云盘列表
        /// <summary>
		/// 切换显示云盘标准页面
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void MWTopCloud_Selected(object sender, RoutedEventArgs e)
        {
            // MP is created after InitializeComponent, so a Selected event raised while the XAML
            // loads finds it null and is ignored.
            if (MP != null)
            {
                if (MWTopSel)
                {
                    MWTopSel = false;
                }
                else
                {
                    // Tab 0 holds the explorer page.
                    MainTab.SelectedIndex = 0;
                    // Coming back from 备份, the explorer is pointed at the cloud root again.
                    if (MainPageVM.DiskType == "backup")
                    {
                        ServeRespone res = MP.MpVM.OpenFolder("0", "我的云盘", "false", "all", true, "Open", "cloud");
                        if (res.Status_Code != "200")
                        {
                            // On failure the error is shown, but the tab switch has already taken
                            // place.
                            ServeCloud.ExceptionMessage(res);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 切换显示备份文件夹；MWTopSel 已置位时（所在文件夹已打开）只清除它
        /// </summary>
        private void MWTopBackups_Selected(object sender, RoutedEventArgs e)
        {
            // Same null guard as MWTopCloud_Selected, for Selected events raised before MP exists.
            if (MP != null)
            {
                if (MWTopSel)
                {
                    MWTopSel = false;
                }
                else
                {
                    MainTab.SelectedIndex = 0;
                    // The explorer is shown in front of 回收站 and the share lists; 全部 is
                    // selected without opening the cloud drive (openDiskOnAllSelected cleared, as
                    // LeftBtnSelected reads it).
                    if (MP.MPLeftBtnL.SelectedIndex != 0)
                    {
                        MainPage.openDiskOnAllSelected = false;
                        MP.MPLeftBtnL.SelectedIndex = 0;
                    }
                    // Unlike the cloud item, which reopens its root only when leaving backup, this
                    // reopens the backup root "B_0" on every selection.
                    ServeRespone res = MP.MpVM.OpenFolder("B_0", "备份文件夹", "false", "all", true, "Open", "backup");
                    if (res.Status_Code != "200")
                    {
                        ServeCloud.ExceptionMessage(res);
                    }
                }
            }
        }
        #endregion
        #region 传输列表

        /// <summary>
        /// 切换到传输列表事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MWTopLoad_Selected(object sender, RoutedEventArgs e)
        {
            // Tab 1 holds the transfer page. The sub-list shown is downloads (index 1) if any
            // exist, else uploads (index 0), else index 3.
            MainTab.SelectedIndex = 1;
            if (LoadPage.DownLoadList.Count > 0)
                LP.LoadLeftBtn.SelectedIndex = 1;
            else if (LoadPage.UpLoadList.Count > 0)
                LP.LoadLeftBtn.SelectedIndex = 0;
            else
                LP.LoadLeftBtn.SelectedIndex = 3;
        }

        /// <summary>
        /// 获取临时token
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 个人中心_Click(object sender, RoutedEventArgs e)
        {
            // A temporary token lets the browser open the web profile without another login.
            ServeRespone TokenRT = ServeCloud.GetTempToken();
            if (TokenRT.Status_Code != "200")
            {
                valrarex.Serves.ServeCloud.ExceptionMessage(TokenRT, null);
                return;
            }
            Dictionary<string, object> dic = TokenRT.Entity as Dictionary<string, object>;
            // web_url appears twice: once as the base of the login_terminal address and once as
            // the prefix of the redirect target, with the temporary token appended last.
            string uri = dic["web_url"].ToString() + "login_terminal?redirect=" + dic["web_url"].ToString() + "profile&token=" + dic["temp_token"].ToString();
            try
            {
                // On .NET Framework, Process.Start with an address opens it in the default
                // handler. Any failure shows a fixed message about the default browser.
                Process.Start(uri);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("未找到默认浏览器。推荐使用Firefox、Chrome浏览器，并设置为默认浏览器");
            }
        }
        #endregion
        #region 注销
        /// <summary>
        /// Non-null entries in the run arrays are transfers currently holding a slot. If any exist,
        /// the user must confirm before logging out.
        /// </summary>
        private void 注销_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<valrarex.Models.Load_File_Model> upIList = LoadPage.UpLoadRun_List.Where(lfm => lfm != null);
            IEnumerable<valrarex.Models.Load_File_Model> downIList = LoadPage.DownLoadRun_List.Where(lfm => lfm != null);
            var UpCount=upIList.Count();
            var DownCount = downIList.Count();
            if (UpCount> 0 || DownCount > 0)
            {
                if (System.Windows.MessageBox.Show("有传输任务进行中，确定要退出吗？", "提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return;
            }
            valrarex.Serves.ServeDataBase serveDataBase = new valrarex.Serves.ServeDataBase();
            serveDataBase.Open();
            List<string> sqls = new List<string>();
            // Turns off AutoLogin for this user (stored as the text "False"), so the restarted app
            // shows the login dialog. SqlText doubles any quote in the user number.
            sqls.Add("UPDATE User SET AutoLogin = '" + (false).ToString() + "' Where User_Number = '" + SqlText(User.User_Number) + "'");
            serveDataBase.batchSql(sqls);
            serveDataBase.Close();
            // The app restarts only after CloseProgre has drained every run slot. If it returns
            // false, the window stays as it is.
            if (CloseProgre("关闭"))
            {
                Rest();
            }
        }
        /// <summary>
        /// Application.Restart starts a new instance of the executable, and Shutdown then ends the
        /// current one.
        /// </summary>
        public static void Rest()
        {
            System.Windows.Forms.Application.Restart();
            App.Current.Shutdown();
        }
        /// <summary>
        /// Does the same as Rest, with an event-handler signature so it can be attached to an
        /// event.
        /// </summary>
        public void CloseSHEvent(object sender,EventArgs e)
        {
            System.Windows.Forms.Application.Restart();
            App.Current.Shutdown();
        }
        #endregion
        #region 退出
        /// <summary>
        /// Uses the same active-transfer check as logout, but leaves AutoLogin unchanged and ends
        /// the server session before Environment.Exit.
        /// </summary>
        private void 退出_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<valrarex.Models.Load_File_Model> upIList = LoadPage.UpLoadRun_List.Where(lfm => lfm != null);
            IEnumerable<valrarex.Models.Load_File_Model> downIList = LoadPage.DownLoadRun_List.Where(lfm => lfm != null);
            var UpCount = upIList.Count();
            var DownCount = downIList.Count();
            if (UpCount > 0 || DownCount > 0)
            {
                if (System.Windows.MessageBox.Show("有传输任务进行中，确定要退出吗？", "提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return;
            }
            if (CloseProgre("关闭"))
            {
                ServeCloud.Logout();
                System.Environment.Exit(0);
            }
        }
        #endregion

        #endregion


        #region 退出后台操作
        /// <summary>
        /// 数据加入数据库，并放入内存任务用于数据库传输还原
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static bool CloseProgre(string operation)
        {
            // Closes the tray icon and stops the load page's work timer, marks every unfinished
            // transfer as paused, then waits for the download and upload run slots to empty.
            // Returns false if anything throws, and then neither caller restarts or exits. By that
            // point the icon and timer may already be stopped.
            try
            {
                RECnotifyIcon.Close();
                LP.WorkTimer.Stop();
                foreach (var lfm in LoadPage.UpLoadList)
                {
                    // "完成", "传输错误" and "取消" are final states and are kept; every other state
                    // becomes "暂停".
                    if (lfm.State != "完成" && lfm.State != "传输错误" && lfm.State != "取消")
                    {
                        lfm.State = "暂停";
                    }
                }
                foreach (var lfm in LoadPage.DownLoadList)
                {
                    if (lfm.State != "完成" && lfm.State != "传输错误" && lfm.State != "取消")
                    {
                        lfm.State = "暂停";
                    }
                }

                // This spins until every download slot is empty. A slot is released only once its
                // worker reports IsRunNow == 0 and its state is terminal, paused or a network error
                // (which cannot be paused), so a worker that never stops keeps this loop running.
                while (!LoadPage.DownLoadRun_List.All(x => x == null))
                {
                    for (int i = 0; i < LoadPage.DownLoadRun_List.Length; i++)
                    {
                        if (LoadPage.DownLoadRun_List[i] != null)
                            if (LoadPage.DownLoadRun_List[i].IsRunNow == 0)
                            {
                                Load_File_Model lfm = LoadPage.DownLoadRun_List[i];
                                if (lfm.State == "暂停" || lfm.State == "取消" || lfm.State == "传输错误" || lfm.State == "网络异常" || lfm.State == "完成")
                                {
                                    //执行后台任务
                                    LoadPage.LoadPage_LoadQueEvent(lfm);
                                    LoadPage.DownLoadRun_List[i] = null;
                                }

                            }
                    }
                }
                // Uploads are drained only after every download slot is null, using the same
                // release rule: the worker has stopped and its state is final, paused or a network
                // error.
                while (!LoadPage.UpLoadRun_List.All(x => x == null))
                {
                    for (int i = 0; i < LoadPage.UpLoadRun_List.Length; i++)
                    {
                        if (LoadPage.UpLoadRun_List[i] != null)
                            if (LoadPage.UpLoadRun_List[i].IsRunNow == 0)
                            {
                                Load_File_Model lfm = LoadPage.UpLoadRun_List[i];
                                if (lfm.State == "暂停" || lfm.State == "取消" || lfm.State == "传输错误" || lfm.State == "网络异常" || lfm.State == "完成")
                                {
                                    //执行后台任务
                                    LoadPage.LoadPage_LoadQueEvent(lfm);
                                    LoadPage.UpLoadRun_List[i] = null;
                                }

                            }
                    }
                }


            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 设置按钮

        /// <summary>
        /// 点击齿轮按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Set_Button_Click(object sender, RoutedEventArgs e)
        {
            // Each click toggles the menu, which opens below the gear button.
            SetBtnMenu.PlacementTarget = Set_Button;
            SetBtnMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            if (SetBtnMenu.IsOpen == true)
            {
                SetBtnMenu.IsOpen = false;
            }
            else
            {
                SetBtnMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// 右键菜单初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetBtnMenu_Initialized(object sender, EventArgs e)
        {
            // Detaching the menu from the button's ContextMenu property stops a right-click from
            // opening it. Set_Button_Click opens it through IsOpen instead.
            Set_Button.ContextMenu = null;
        }

        /// <summary>
        /// 右键菜单退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Like the close button, this only hides the window.
            MyClose();
        }

        /// <summary>
        /// 右键菜单设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // The dialog is modal and is kept in the static set field while open.
            set = new Setting();
            set.ShowDialog();
        }
        #endregion
        #region 数据库传输记录还原

        /// <summary>
        /// 加载传输数据
        /// </summary>
        public static void GetDBLoad()
        {
            // Rebuilds the transfer lists for the current user from the Progress table. Each row
            // becomes a Load_File_Model, upload rows get their saved chunk records, and the model
            // goes to LoadPageControl.LoadListAdd. The method then loads the log file name, or
            // creates one on first run.
            valrarex.Serves.ServeDataBase serveDataBase = new valrarex.Serves.ServeDataBase();
            serveDataBase.Open();
            // SqlText doubles quotes, so a user number a'b becomes the literal 'a''b'.
            DataTable dataTable = serveDataBase.tableSql("SELECT * FROM Progress Where User = '" + SqlText(User.User_Number) + "'");
            List<string> sqls = new List<string>();
            // This clears UpFolder_File_Info for every user, not just the current one.
            sqls.Add("DELETE FROM UpFolder_File_Info");
            serveDataBase.batchSql(sqls);
            foreach (DataRow dr in dataTable.Rows)
            {
                Load_File_Model lfm = new Load_File_Model();
                lfm.Progress_ID = dr["Progress_ID"].ToString();
                lfm.Progress_Type = dr["Progress_Type"].ToString();
                lfm.User = User.User_Number;
                lfm.DisplayIco = dr["DisplayIco"].ToString();
                lfm.File_Size_Display = dr["File_Size_Display"].ToString();
                // decimal.Parse and long.Parse throw on empty or non-numeric text. That happens
                // before the per-row try below, so the exception leaves GetDBLoad.
                lfm.File_Size_Now = decimal.Parse(dr["File_Size_Now"].ToString());
                lfm.File_Size_Load = decimal.Parse(dr["File_Size_Load"].ToString());
                // Flags are stored as bool.ToString text, so only the exact text "True" gives
                // true.
                lfm.resume = dr["resume"].ToString() == "True";
                lfm.ReadOnly = dr["ReadOnly"].ToString() == "True";
                lfm.File_ID = dr["File_ID"] == null ? null : dr["File_ID"].ToString();
                lfm.Father_ID = dr["Father_ID"].ToString();
                lfm.File_Name = dr["File_Name"].ToString();
                lfm.File_Type = dr["File_Type"].ToString();
                lfm.File_Size = long.Parse(dr["File_Size"].ToString());
                lfm.Local_Address = dr["Local_Address"].ToString();
                lfm.File_Url = dr["File_Url"].ToString();
                lfm.Disk_Type = dr["Disk_Type"].ToString();

                lfm.Load_Time = "- -";
                lfm.Load_Speed = "- -";
                lfm.UpLoadHash = dr["UpLoadHash"].ToString();
                lfm.OverTime = dr["OverTime"].ToString();
                lfm.Load_Speed = dr["Load_Speed"].ToString();
                lfm.Upload_token = dr["Upload_token"].ToString();
                // An empty ExState column becomes null.
                lfm.ExState = dr["ExState"].ToString() == "" ? null : dr["ExState"].ToString();
                // Only upload and backup-upload rows have chunk records. Each record keeps its
                // chunk hash, target address and a formData JSON list of ChunkStruck fields.
                if (lfm.Progress_Type == "Up_Load" || lfm.Progress_Type == "Backups_Load")
                {
                    DataTable tableSql = serveDataBase.tableSql("SELECT * FROM Progress_Chunks WHERE Progress_ID = '" + SqlText(lfm.Progress_ID) + "'");
                    if (tableSql.Rows.Count != 0)
                    {
                        foreach (DataRow trow in tableSql.Rows)
                        {
                            Progress_Chunk prc = new Progress_Chunk();
                            prc.Progress_ID = trow["Progress_ID"].ToString();
                            prc.ChunkHash = trow["ChunkHash"].ToString();
                            prc.File_name = trow["file_name"].ToString();
                            prc.Url = trow["url"].ToString();
                            // JsonConvert throws on malformed JSON and returns null for the text
                            // "null".
                            prc.Details = JsonConvert.DeserializeObject<List<valrarex.Models.ChunkStruck>>(trow["formData"].ToString());
                            lfm.Progress_Chunk_List.Add(prc);
                        }
                    }
                }

                // Every running, waiting, new or failed state is restored as "暂停", so nothing
                // restarts by itself after launch. Other states keep both their stored State and
                // Display_State.
                if (dr["State"].ToString() == "执行中" || dr["State"].ToString() == "网络异常" || dr["State"].ToString() == "传输错误" || dr["State"].ToString() == "暂停" || dr["State"].ToString() == "等待" || dr["State"].ToString() == "新建")
                {
                    lfm.State = "暂停";
                    lfm.Display_State = "暂停";
                }
                else
                {
                    lfm.State = dr["State"].ToString();
                    lfm.Display_State = dr["Display_State"].ToString();
                }

                // If adding a restored transfer throws, that row is skipped; the remaining rows are
                // still restored and the log name is still read.
                try
                {
                    valrarex.Controls.LoadPageControl.LoadListAdd(lfm, false);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            // The LogName table holds one row. On first run the name is the milliseconds since
            // 1970-01-01 (the epoch converted to local time), written in hex; for example, 1000000
            // ms gives "f4240". The "x2" format only pads to at least two digits.
            DataTable dtl = serveDataBase.tableSql("SELECT * FROM LogName");
            if(dtl.Rows.Count>0)
            LogName = dtl.Rows[0]["Name"].ToString();
            else
            {
                LogName = ((long)(DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalMilliseconds).ToString("x2");
                serveDataBase.batchSql(new List<string>() { "INSERT INTO LogName VALUES('" + LogName + "')" });
            }
            serveDataBase.Close();
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string SqlText(string value)
        {
            // A null value passes through, and the surrounding quotes then form the empty literal
            // ''.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion 
        #region 关闭窗体动画以及关闭窗体操作
        /// <summary>
        /// 关闭事件
        /// </summary>
        private void valrarex_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the process alive, and the window is hidden instead. The
            // process ends only through the 退出 and 注销 paths.
            e.Cancel = true;
            MyClose();
        }
        #endregion
    }

    /// <summary>
    /// 右上角用户列表
    /// </summary>

    public partial class MainWindow : Window
    {
        #region 右上角用户列表
        /// <summary>
        /// This timer hides the user panel. AutoReset is on by default, so it fires every second
        /// while running.
        /// </summary>
        System.Timers.Timer UserPanelTimer = new System.Timers.Timer(1000);
        int maxState = 0;//0：窗口正常，1：窗口最大化
        bool isinUserG = false;//鼠标是否在用户界面上
        bool isinUserB = false;//鼠标是否在用户面板上                    
        #region 用户列表
        /// <summary>
        /// Hovering over the avatar shows the panel. The avatar handler is removed so it does not
        /// fire again while the panel is open, and window-wide MouseMove tracking starts so leaving
        /// can be detected.
        /// </summary>
        private void UserGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            UserBorder.Visibility = Visibility.Visible;
            AvatarImage.MouseEnter -= UserGrid_MouseEnter;
            this.MouseMove += MainWindow_MouseMove;
        }
        /// <summary>
        /// When the pointer is over neither the name nor the panel, the hide timer runs; once the
        /// pointer is back over either, it is stopped. The panel hides after about one second
        /// outside both.
        /// </summary>
        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isinUserG && !isinUserB)
            {
                UserPanelTimer.Start();
            }
            else
            {
                UserPanelTimer.Stop();
            }
        }
        #region 定时器
        /// <summary>
        /// Elapsed runs off the UI thread, so the change is marshalled through the Dispatcher.
        /// Exceptions such as those during shutdown are swallowed.
        /// </summary>
        private void UserPanelTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                this.UserBorder.Dispatcher.Invoke(new Action(() =>
                {
                    UserBorder.Visibility = Visibility.Collapsed;
                }));
            }
            catch (Exception ex) { }
        }
        #endregion
        /// <summary>
        /// Mirrors UserGrid_MouseEnter. Each hide puts back the avatar handler that each show
        /// removed, and removes the MouseMove handler it added, so the subscriptions stay balanced.
        /// Only the Visibility property is checked, so hiding the whole window while the panel is
        /// Visible changes nothing.
        /// </summary>
        private void UserBorder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Border userBorder = sender as Border;
            if (userBorder.Visibility == Visibility.Visible)
            {
            }
            else
            {
                AvatarImage.MouseEnter += UserGrid_MouseEnter;
                this.MouseMove -= MainWindow_MouseMove;
            }
        }
        /// <summary>
        /// These four handlers keep isinUserG and isinUserB in step with the pointer, for
        /// MainWindow_MouseMove to read.
        /// </summary>
        private void MainTopUName_MouseLeave(object sender, MouseEventArgs e)
        {
            isinUserG = false;
        }

        private void MainTopUName_MouseEnter(object sender, MouseEventArgs e)
        {
            isinUserG = true;
        }

        private void UserBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            isinUserB = false;
        }

        private void UserBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            isinUserB = true;
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // The version window is modal.
            VersionWindow vw = new VersionWindow();
            vw.ShowDialog();
        }
        #endregion
        #endregion


        /// <summary>
        /// 关闭窗口时隐藏窗口
        /// </summary>
        private void MyClose()
        {
            // Hides the window and resets it to Normal with maxState 0, so a window shown again
            // starts unmaximized and the maximize button's record matches.
            this.Visibility = Visibility.Hidden;
            this.WindowState = WindowState.Normal;
            maxState = 0;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The size and log handlers are attached only after the first render. The log upload
            // starts one second later on a timer thread, away from the UI thread.
            MP.SizeChanged += MP.Page_SizeChanged;
            LogT.Elapsed += LogT_Elapsed;
            LogT.Start();
            //判断启动参数，如果为WEB下载，则执行下载
            if (ProgramUri != null)
            {
                // Start-up arguments are acted on only here, once, after the pages exist. A new
                // object is passed as the sender.
                LP.SL.ProgramUpLoadEH_Run(new object(), new StartLoad.LoadEventArgs(ProgramUri));
                
            }
            if (WebUri != null)
            {
                LP.SL.WebDownLoadEH_Run(new object(), new StartLoad.LoadEventArgs(WebUri));
            }
        }
        System.Timers.Timer LogT = new System.Timers.Timer(1000);
        void LogT_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A one-shot task: the timer is stopped, disposed and unhooked before any work, so the
            // upload runs at most once per launch.
            LogT.Stop();
            LogT.Dispose();
            LogT.Elapsed -= LogT_Elapsed;
            // The log lives at AppData\Rec\<LogName>, and nothing is done if that file does not
            // exist.
            String jsonFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Rec\" + LogName;
            if (File.Exists(jsonFile))
            {
                FileStream GetCFStream = null;
                try
                {
                    GetCFStream = new FileStream(jsonFile, FileMode.Open,
                    FileAccess.Read);
                }
                catch (Exception ex) { return; }
                // GetHash reads from the stream's current position, which is 0 on a newly opened
                // stream. It returns null if hashing throws.
                var HashRt = GetHash(GetCFStream);
                if (HashRt == null)
                {
                    GetCFStream.Close();
                    GetCFStream.Dispose();
                    return;
                }
                string FileHash = HashRt["Hash"].ToString();
                List<valrarex.Models.Progress_Chunk> Chnk_List = HashRt["Chunk_List"] as List<valrarex.Models.Progress_Chunk>;
                String uptoken = null;
                // The length is read before the stream is closed, because the size is sent with
                // the hash.
                long size = GetCFStream.Length;
                GetCFStream.Close();
                GetCFStream.Dispose();


                // The server reply decides the next step. 500, 410 and any other code leave the
                // file for a later launch, 201 deletes it without uploading, and 200 supplies
                // per-chunk upload parameters.
                ServeRespone LogRT = ServeCloud.UpLoadLog(User.Storage, DateTime.Now.ToLongTimeString(), size.ToString(), HashRt["Hash"].ToString());
                if (LogRT.Status_Code == "500")
                    return;
                if (LogRT.Status_Code == "201")
                {
                    File.Delete(jsonFile);
                    return;
                }
                else if (LogRT.Status_Code == "200")
                {
                    Dictionary<string, object> dc = LogRT.Entity as Dictionary<string, object>;
                    uptoken = dc["upload_token"].ToString();
                    // upload_params holds one list per chunk, in the same order as Chnk_List. An
                    // entry keyed "url" sets the chunk's address; other entries are kept in
                    // Details only when their request_type is formData or header.
                    for (int Number = 0; Number < Chnk_List.Count; Number++)
                    {
                        foreach (Dictionary<string, object> item in (dc["upload_params"] as ArrayList)[Number] as ArrayList)
                        {
                            if (item["key"].ToString() == "url")
                            {
                                Chnk_List[Number].Url = item["value"].ToString();
                            }
                            else if (item["request_type"].ToString() == "formData" || item["request_type"].ToString() == "header")
                            {
                                Chnk_List[Number].Details.Add(new ChunkStruck() { key = item["key"].ToString(), request_type = item["request_type"].ToString(), value = item["value"].ToString() });
                            }
                        }
                    }

                }
                else if (LogRT.Status_Code == "410")
                {
                    return;
                }
                else
                {
                    return;
                }
                // The upload starts at chunk 0, reopening the file by path.
                Log_Up_Load_Run(jsonFile, 0, Chnk_List, uptoken);
            }



        }
        /// <summary>
        /// 分段上传与续传执行内容
        /// </summary>
        public static void Log_Up_Load_Run(string LogPath, int Number, System.Collections.Generic.List<valrarex.Models.Progress_Chunk> Chunk_List, string upload_token)
        {
            // Uploads a log file in chunks starting at index Number, then reports completion with
            // upload_token. An empty file is deleted without contacting the server. Chunk i is
            // read from offset i * Chunk_Size, and the last chunk takes the rest of the file. With
            // a 4 MB Chunk_Size and a 10 MB file, that gives reads at 0, 4 MB and 8 MB, the last
            // being 2 MB. Any read or upload exception closes the file and returns, leaving it in
            // place.
            byte[] ChunkByte;
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(LogPath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                return;
            }
            if (fileStream.Length == 0)
            {
                fileStream.Close();
                fileStream.Dispose();
                File.Delete(LogPath);
            }
            else
            {
                try
                {
                    fileStream.Position = 0;
                    for (; Number < Chunk_List.Count; Number++)
                    {
                        if (Number == (Chunk_List.Count - 1))
                        {
                            // Sized from the current position, which after the previous chunk's
                            // read is the start of this chunk. A single-chunk file, read from
                            // position 0, takes its whole length.
                            ChunkByte = new Byte[fileStream.Length - fileStream.Position];
                        }
                        else
                        {
                            ChunkByte = new Byte[ClientSystem.Chunk_Size];
                        }
                        //客户端执行上传分块
                        try
                        {
                            fileStream.Position = Number * ClientSystem.Chunk_Size;
                            fileStream.Read(ChunkByte, 0, ChunkByte.Length);
                        }
                        catch (Exception ex)
                        {
                            fileStream.Close();
                            fileStream.Dispose();
                            return;
                        }

                        String Re_Chunk_Hash = "";
                        // The storage type selects the upload routine, matching GetHash, which
                        // also treats "moss" differently.
                        switch (User.Storage)
                        {
                            case "openstack":
                                Re_Chunk_Hash = LoadPageControl.OpenStack_Chunk_Up_Load( ChunkByte, Chunk_List[Number]);
                                break;
                            default:
                                LoadPageControl.Moss_Load(ChunkByte, Chunk_List[Number]);
                                break;
                        }
                        if (!Re_Chunk_Hash.Contains(""))
                        {
                            fileStream.Close();
                            fileStream.Dispose();
                            return;
                        }

                        ChunkByte = null;
                    }

                }
                catch (Exception ex)
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                    return;
                }
                // The file is closed before the completion call. Only a 200 reply deletes it and
                // rotates LogName; any other reply keeps it for the next launch.
                fileStream.Close();
                fileStream.Dispose();
                //服务器判定上传完成信息
                ServeRespone Folder_Over_RT = ServeCloud.LogOver(upload_token);
                if (Folder_Over_RT.Status_Code != "200")
                {
                    return;
                }
                File.Delete(LogPath);
                valrarex.Serves.ServeDataBase serveDataBase = new valrarex.Serves.ServeDataBase();
                serveDataBase.Open();
                List<string> sqls = new List<string>();
                sqls.Add("DELETE FROM LogName");
                serveDataBase.batchSql(sqls);
                // Same hex-milliseconds naming as in GetDBLoad, so the next log goes to a new
                // file.
                LogName = ((long)(DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalMilliseconds).ToString("x2");
                serveDataBase.batchSql(new List<string>() { "INSERT INTO LogName VALUES('" + LogName + "')" });
                serveDataBase.Close();
            }
        }

        /// <summary>
        /// 计算分段哈希值
        /// </summary>
        /// <param name="GetCFStream"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetHash(FileStream GetCFStream)
        {
            // Returns the "Chunk_List" entry with one Progress_Chunk per chunk hash, plus a "Hash"
            // entry for the whole file. On "moss" storage a file no larger than Chunk_Size gets
            // one plain MD5. Otherwise each Chunk_Size block is hashed with MD5, and the combined
            // hash is built from those digests in one of two ways depending on storage.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            List<Progress_Chunk> Chunk_List = new List<Progress_Chunk>();
            dic.Add("Chunk_List", Chunk_List);
            string QSHash = "";
            // A "moss" file of exactly Chunk_Size bytes still takes this single-hash branch, and
            // an empty file gives the MD5 of zero bytes.
            if (User.Storage == "moss" && GetCFStream.Length <= ClientSystem.Chunk_Size)
            {
                Progress_Chunk prc = new Progress_Chunk();
                MD5 md5Hasher = new MD5CryptoServiceProvider();
                byte[] block2 = new byte[GetCFStream.Length];
                GetCFStream.Read(block2, 0, block2.Length);
                byte[] hashBytes2 = md5Hasher.ComputeHash(block2);
                for (int i = 0; i < hashBytes2.Length; i++)
                {
                    QSHash += hashBytes2[i].ToString("x2");
                }
                prc.ChunkHash = QSHash;
                dic.Add("Hash", QSHash);
                Chunk_List.Add(prc);
                return dic;
            }
            else
            {

                try
                {
                    MD5 md5Hasher = new MD5CryptoServiceProvider();
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    long Buff_Size = ClientSystem.Chunk_Size;
                    // For non-"moss" storage even a small file comes here and gives one chunk,
                    // whose combined hash is the MD5 of its 32 hex characters.
                    while (GetCFStream.Position < GetCFStream.Length)
                    {

                        byte[] block;
                        // The last block is shorter. A 10 MB file with 4 MB chunks is read as 4
                        // MB, 4 MB and 2 MB.
                        if ((GetCFStream.Length - GetCFStream.Position) < Buff_Size)
                        {
                            block = new byte[GetCFStream.Length - GetCFStream.Position];
                        }
                        else
                        {
                            block = new byte[Buff_Size];
                        }

                        GetCFStream.Read(block, 0, block.Length);
                        byte[] hashBytes = md5Hasher.ComputeHash(block);
                        block = null;
                        System.Text.StringBuilder sbch = new System.Text.StringBuilder();
                        for (int i = 0; i < hashBytes.Length; i++)
                        {
                            sb.Append(hashBytes[i].ToString("x2"));
                            sbch.Append(hashBytes[i].ToString("x2"));
                        }
                        Progress_Chunk prc = new Progress_Chunk();
                        prc.ChunkHash = sbch.ToString();
                        Chunk_List.Add(prc);

                    }
                    if (User.Storage == "moss")
                    {
                        List<byte> Data = new List<byte>();
                        // Each pair of hex characters becomes one byte again, so two chunks give
                        // 64 characters and 32 raw digest bytes, and those bytes are hashed.
                        for (int i = 0; i < (sb.ToString().Length) / 2; i++)//获取HASH拼接做MD5检验
                        {
                            Data.Add(Convert.ToByte(sb.ToString().Substring(i * 2, 2), 16));
                        }
                        byte[] hashBytes = md5Hasher.ComputeHash(Data.ToArray());
                        sb = new System.Text.StringBuilder();
                        for (int i = 0; i < hashBytes.Length; i++)
                        {
                            sb.Append(hashBytes[i].ToString("x2"));
                        }
                        // The trailing count is the number of chunks hashed. For example, a 10 MB
                        // log with 4 MB chunks gives 3, and 8 MB with 4 MB chunks gives 2.
                        QSHash = sb.ToString() + "-" + Chunk_List.Count;
                    }
                    else
                    {
                        // Other storage hashes the UTF-8 text of the concatenated hex digests
                        // rather than the raw digest bytes.
                        byte[] hashBytes = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
                        sb = new System.Text.StringBuilder();
                        for (int i = 0; i < hashBytes.Length; i++)
                        {
                            sb.Append(hashBytes[i].ToString("x2"));
                        }
                        QSHash = sb.ToString();
                    }
                    dic.Add("Hash", QSHash);
                    return dic;
                }
                catch (Exception e)
                {
                    // Any exception gives null, and LogT_Elapsed then closes the stream and stops.
                    return null;
                }
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens the web update page the same way 个人中心_Click opens the profile. Here a browser
        /// failure shows the exception's own message.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ServeRespone TokenRT = ServeCloud.GetTempToken();
            if (TokenRT.Status_Code == "200")
            {
                Dictionary<string, object> dic = TokenRT.Entity as Dictionary<string, object>;
                string uri = dic["web_url"].ToString() + "login_terminal?redirect=" + dic["web_url"].ToString()+"windows_update&token=" + dic["temp_token"].ToString();
                try
                {
                    Process.Start(uri);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            else
            {
                valrarex.Serves.ServeCloud.ExceptionMessage(TokenRT, null);
                return;
            }
        }
    }
}
