/*
 * Shows the login window: saved accounts are read from the local User table into a bound list, the
 * last-used account fills the form, and a two-second timer may auto-login it. Every login request,
 * whether from the button, the Enter key or the timer, copies the form into a bgArgument and runs
 * ServeCloud.Login on loginWorker. The completion handler either closes the window with result set
 * to success or shows the returned message. After the first render, a network check and then a
 * one-shot version-check task run, and login is refused while VLab is visible. A differing server
 * version leads UpDatePage to download and MD5-check package files under AppData\Rec\RecUpDate and
 * record the startup path; the client then starts the updater and exits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valrarex.Models;
using valrarex.Properties;
using valrarex.Serves;

namespace valrarex.View
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : Window
    {
        private IntPtr WS_SHOWNORMAL = new IntPtr(1); //设定状态参数WS_SHOWNORMAL  
        /// <summary>
        /// Filled once by GetUser and bound to UserList. The same instance goes to ServeCloud.Login
        /// in every bgArgument, and the list's delete button removes entries from it.
        /// </summary>
        private ObservableCollection<LoginUserModel> User_Name_List = new ObservableCollection<LoginUserModel>();//储存用户信息
        /// <summary>
        /// Started only by GetUser, for an account saved with auto-login. Elapsed fires on a
        /// thread-pool thread, so the handler marshals to the UI. It keeps ticking every 2000 ms
        /// until TLogin stops it.
        /// </summary>
        public System.Timers.Timer autoLoginTimer = new System.Timers.Timer(2000);//自动登录计时器
        /// <summary>
        /// Starts at the initial value. The worker completion sets the success string, and the
        /// close paths set the closed string unless success was already recorded.
        /// </summary>
        public string result = "验证登录";//退出结果
        /// <summary>
        /// Assigned only in GetUser, for the auto-login account; otherwise it stays null. TLogin
        /// reads it, and TLogin only runs from the timer, which is started right after LUM is set.
        /// </summary>
        LoginUserModel LUM = null;
        public BackgroundWorker loginWorker = new BackgroundWorker();
        /// <summary>
        /// Created unstarted. A Task can be started only once, so PingDetection must start it no
        /// more than once for this window. A static method is needed here because an instance field
        /// initializer cannot refer to instance members.
        /// </summary>
        Task<ServeRespone> clientInfoTask = new Task<ServeRespone>(GetClientInfo);
        /// <summary>
        /// InitializeComponent must run before GetUser, which writes to the controls. The Elapsed
        /// handler is attached first because GetUser may start the timer.
        /// </summary>
        public Login()
        {
            InitializeComponent();
            autoLoginTimer.Elapsed += AutoLoginTimer_Elapsed;//自动登录
            GetUser();//从数据库获取用户信息
            UserList.ItemsSource = User_Name_List;//绑定展示列表

            loginWorker.WorkerSupportsCancellation = true;
            loginWorker.DoWork += LoginWorker_DoWork;
            loginWorker.RunWorkerCompleted += LoginWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync, here the UI
        /// thread. e.Result is the KeyValuePair from ServeCloud.Login: Key true closes the window
        /// as a success, and Key false shows Value as the message.
        /// </summary>
        private void LoginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { Login_Button2.IsEnabled = true; return true; });
            KeyValuePair<bool, string> loginResult = (KeyValuePair<bool, string>)e.Result;
            if (loginResult.Key)
            {
                result = "登录成功";
                this.Close();
            }
            else
            {
                MessageBox.Show(loginResult.Value, "提示", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// A snapshot of the form values, taken on the UI thread, because DoWork runs on a pool
        /// thread and reads only this struct. IsAccountLogin is true for the first login tab and
        /// false for the second.
        /// </summary>
        private struct bgArgument
        {
            public string UserName;
            public string UserPassword;
            public ObservableCollection<LoginUserModel> User_Name_List;
            public bool RememberPassword;
            public bool AutoLogin;
            public bool IsAccountLogin;
        }
        /// <summary>
        /// Runs on a pool thread, so Login_Button2 is disabled through the dispatcher. The
        /// completion handler re-enables it.
        /// </summary>
        private void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bgArgument bga = (bgArgument)e.Argument;
            Application.Current.Dispatcher.Invoke(() => { Login_Button2.IsEnabled = false; return false; });
            e.Result = ServeCloud.Login(bga.UserName, bga.UserPassword, bga.User_Name_List, bga.RememberPassword, bga.AutoLogin, bga.IsAccountLogin);
        }

        /// <summary>
        /// Exceptions from the marshalled call are swallowed, so a failing attempt just lets the
        /// timer tick again.
        /// </summary>
        private void AutoLoginTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() => TLogin());
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Proceeds only when no login is running and VLab is hidden, that is after the network and
        /// version checks finish. Otherwise the next tick, 2 s later, tries again. Stopping the
        /// timer first limits auto-login to one attempt, which uses the saved password and flags
        /// from LUM.
        /// </summary>
        private void TLogin()
        {
            //网络检测与版本检测结束后只自动登录一次
            if (!loginWorker.IsBusy && VLab.Visibility != Visibility.Visible)
            {
                autoLoginTimer.Stop();
                loginWorker.RunWorkerAsync(new bgArgument
                {
                    UserName = LUM.UserName,
                    UserPassword = LUM.UserPassWord,
                    User_Name_List = User_Name_List,
                    RememberPassword = LUM.LastPas,
                    AutoLogin = LUM.AutoLogin,
                    IsAccountLogin = true
                });
            }
        }
        //登录按钮
        private void Login_Button_Click(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync on a busy worker throws InvalidOperationException, so repeated clicks
            // during a login are ignored.
            if (loginWorker.IsBusy)
            {
                return;
            }

            // A visible VLab means the network or version check has not finished, so its text is
            // shown instead of logging in.
            if (VLab.Visibility == Visibility.Visible)
            {
                MessageBox.Show(VLab.Content.ToString());
            }
            else if (LoginType.SelectedIndex == 0 && (UserName.Text.ToString() == "" || UserPass.Password.ToString() == ""))
            {
                MessageBox.Show("请输入帐号密码", "提示", MessageBoxButton.OK);
            }
            else if (LoginType.SelectedIndex == 1 && (UserName2.Text.ToString() == "" || UserPass2.Password.ToString() == ""))
            {
                MessageBox.Show("请输入统一身份认证帐号密码", "提示", MessageBoxButton.OK);
            }
            else
            {
                // Index 0 reads UserName and UserPass as an account login; index 1 reads UserName2
                // and UserPass2 with IsAccountLogin false. Both tabs share the two checkboxes.
                if (LoginType.SelectedIndex == 0)
                {
                    loginWorker.RunWorkerAsync(new bgArgument
                    {
                        UserName = UserName.Text.ToString(),
                        UserPassword = UserPass.Password.ToString(),
                        User_Name_List = User_Name_List,
                        RememberPassword = (bool)CheckBox_1.IsChecked,
                        AutoLogin = (bool)CheckBox_2.IsChecked,
                        IsAccountLogin = true
                    });
                }
                else
                {
                    loginWorker.RunWorkerAsync(new bgArgument
                    {
                        UserName = UserName2.Text.ToString(),
                        UserPassword = UserPass2.Password.ToString(),
                        User_Name_List = User_Name_List,
                        RememberPassword = (bool)CheckBox_1.IsChecked,
                        AutoLogin = (bool)CheckBox_2.IsChecked,
                        IsAccountLogin = false
                    });
                }
            }
        }
        //窗口关闭时
        private void UserName_Combo_DropDownClosed(object sender, EventArgs e)
        {
            // Does not overwrite a recorded success, so only a window that did not log in ends
            // with the closed value.
            if (result != "登录成功")
            {
                result = "关闭";
            }
        }

        //公共处理
        #region
        /// <summary>
        /// 从数据库取信息
        /// </summary>
        private void GetUser()
        {

            // The connection is closed before the rows are walked, because the DataTable already
            // holds every row. Stored passwords pass through ServeCloud.UnprotectPassword.
            ServeDataBase Sd = new ServeDataBase();
            Sd.Open();//打开数据库
            DataTable UserInfo = Sd.tableSql("Select * From User");//从数据库获取用户信息，存到datatable中
            Sd.Close();//关闭数据库
            foreach (DataRow row in UserInfo.Rows)
            {
                LoginUserModel user = new LoginUserModel();//实例化用户信息
                user.UserID = row["User_Number"].ToString();
                user.UserName = row["UserName"].ToString();
                user.UserPassWord = ServeCloud.UnprotectPassword(row["PassWord"].ToString());
                user.Last = Convert.ToBoolean(row["Last"]);
                user.LastPas = Convert.ToBoolean(row["LastPas"]);
                user.IsRecUser = Convert.ToBoolean(row["IsRecUser"]);
                user.AutoLogin = Convert.ToBoolean(row["AutoLogin"]);
                user.UpLoadCount = Convert.ToInt32(row["UpLoadCount"]);
                user.DownLoadCount = Convert.ToInt32(row["DownLoadCount"]);
                user.BackupsCount = Convert.ToInt32(row["BackupsCount"]);
                User_Name_List.Add(user);//添加到集合
                // Only rows with Last set touch the form. If several rows have it, the later row's
                // values overwrite the earlier ones. Auto-login needs Last, LastPas and AutoLogin
                // all true.
                if (user.Last)//如果有最近登录
                {
                    UserName.Text = user.UserName;//显示在用户名框
                    if (user.LastPas)//如果有记住密码
                    {
                        UserPass.Password = user.UserPassWord;//显示在登录框
                        CheckBox_1.IsChecked = user.LastPas;//记住密码框变为显示
                        if (user.AutoLogin)//如果是自动登录
                        {
                            CheckBox_2.IsChecked = user.AutoLogin;
                            // The input controls are locked and the Click handler is detached, so
                            // a manual login cannot start alongside the pending timer login.
                            // LoginType is forced to 0 because TLogin always sends an account
                            // login.
                            UserATB.IsEnabled = false;
                            UserName.IsEnabled = false;
                            UserListBtn.IsEnabled = false;
                            UserPass.IsEnabled = false;
                            CheckBox_1.IsEnabled = false;
                            CheckBox_2.IsEnabled = false;
                            Login_Button.Click -= Login_Button_Click;
                            LoginType.SelectedIndex = 0;
                            LUM = user;
                            autoLoginTimer.Start();
                        }
                    }
                }
                else
                {
                    continue;
                }
            }
        }
        #endregion
        //自动登录被点击
        private void CheckBox_2_Click(object sender, RoutedEventArgs e)
        {
            // Checking auto-login also checks remember-password, and CheckBox_1_Click clears
            // auto-login when remember-password is unchecked. Together they keep AutoLogin true
            // only while LastPas is true, the same nesting GetUser expects.
            if ((bool)CheckBox_2.IsChecked == true)
            {
                CheckBox_1.IsChecked = true;
            }
        }
        //记住密码被点击
        private void CheckBox_1_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)CheckBox_1.IsChecked == false)
            {
                CheckBox_2.IsChecked = false;
            }
        }

        //关闭按钮
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            result = "关闭";
        }
        //最小化按钮
        private void Min_Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        //列表显示隐藏
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The account list and the password area swap visibility, so exactly one of them is
            // shown after each click.
            if (UserList.Visibility != Visibility.Visible)
            {
                UserList.Visibility = Visibility.Visible;
                PassWordGrd.Visibility = Visibility.Hidden;
            }
            else
            {
                UserList.Visibility = Visibility.Hidden;
                PassWordGrd.Visibility = Visibility.Visible;
            }
        }
        //列表选择后
        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            // The item's Content is the LoginUserModel from User_Name_List. The saved password and
            // flags are copied only when LastPas is set; otherwise the password and both boxes are
            // cleared.
            ListBoxItem lbt = sender as ListBoxItem;
            LoginUserModel lum = lbt.Content as LoginUserModel;
            if (lum.LastPas == true)
            {
                UserName.Text = lum.UserName;
                UserPass.Password = lum.UserPassWord;
                CheckBox_1.IsChecked = lum.LastPas;
                CheckBox_2.IsChecked = lum.AutoLogin;
            }
            else
            {
                UserName.Text = lum.UserName;
                UserPass.Password = null;
                CheckBox_1.IsChecked = false;
                CheckBox_2.IsChecked = false;
            }
            // Clearing the selection lets a later pick of the same entry raise Selected again.
            UserList.SelectedIndex = -1;
            UserList.Visibility = Visibility.Hidden;
            PassWordGrd.Visibility = Visibility.Visible;
        }
        //任意按钮
        private void UserPass_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter repeats the login-button logic. It starts a login only when VLab is exactly
            // Hidden, so a Collapsed VLab does nothing on Enter.
            if (loginWorker.IsBusy)
            {
                return;
            }
            if (e.Key == Key.Enter && VLab.Visibility == Visibility.Visible)
            {
                MessageBox.Show(VLab.Content.ToString());
            }
            else if (e.Key == Key.Enter && VLab.Visibility == Visibility.Hidden)
            {
                if (LoginType.SelectedIndex == 0 && (UserName.Text.ToString() == "" || UserPass.Password.ToString() == ""))
                {
                    MessageBox.Show("请输入帐号密码", "提示", MessageBoxButton.OK);
                }
                else if (LoginType.SelectedIndex == 1 && (UserName2.Text.ToString() == "" || UserPass2.Password.ToString() == ""))
                {
                    MessageBox.Show("请输入统一身份认证帐号密码", "提示", MessageBoxButton.OK);
                }
                else
                {

                    if (LoginType.SelectedIndex == 0)
                    {
                        loginWorker.RunWorkerAsync(new bgArgument
                        {
                            UserName = UserName.Text.ToString(),
                            UserPassword = UserPass.Password.ToString(),
                            User_Name_List = User_Name_List,
                            RememberPassword = (bool)CheckBox_1.IsChecked,
                            AutoLogin = (bool)CheckBox_2.IsChecked,
                            IsAccountLogin = true
                        });
                    }
                    else
                    {
                        loginWorker.RunWorkerAsync(new bgArgument
                        {
                            UserName = UserName2.Text.ToString(),
                            UserPassword = UserPass2.Password.ToString(),
                            User_Name_List = User_Name_List,
                            RememberPassword = (bool)CheckBox_1.IsChecked,
                            AutoLogin = (bool)CheckBox_2.IsChecked,
                            IsAccountLogin = false
                        });
                    }
                }
            }
            else if (e.Key == Key.OemPlus && UserName.Text.ToString() == "Rec20181024952")
            {
                // A synchronous version check on the UI thread against ClientInfo2. It runs only
                // for OemPlus while UserName holds the fixed account name compared above. Status
                // 500 returns silently, and any other non-200 status offers the download page.
                ServeRespone ssr = ServeCloud.ClientInfo2();
                if (ssr.Status_Code != "200")
                {
                    if (ssr.Status_Code == "500")
                    {
                        return;
                    }
                    else
                    {
                        if (MessageBox.Show("当前客户端版本有误，请下载最新版本", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            System.Diagnostics.Process.Start("http://cloud-disk.example/download");
                        }
                        return;
                    }
                }
                Dictionary<string, object> DicData = (Dictionary<string, object>)ssr.Entity;
                // Uses string inequality, not an ordering, so any version differing from the
                // server's triggers the update path. is_upgrade true forces the update; false asks
                // first.
                if (ClientSystem.Version != Convert.ToString(DicData["current_version"]))
                {
                    if (Convert.ToBoolean(DicData["is_upgrade"]) == true)
                    {
                        // UpDatePage must finish before the updater starts, since the updater
                        // works from the downloaded files and MainPath. Environment.Exit then ends
                        // the process without the normal window close, so result is not set.
                        this.UpDatePage(ssr);
                        System.Diagnostics.Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\RecUpDate.exe", valrarex.Properties.Resources.Url1 + "test/client/info|" + ClientSystem.Version);
                        //启动升级程序路径
                        Environment.Exit(0);
                        //关闭客户端
                    }
                    else
                    {
                        if (MessageBox.Show("有新版本更新，是否升级？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            this.UpDatePage(ssr);
                            System.Diagnostics.Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\RecUpDate.exe", valrarex.Properties.Resources.Url1 + "test/client/info|" + ClientSystem.Version);
                            //启动升级程序路径
                            Environment.Exit(0);
                            //关闭客户端
                        }
                    }
                }
            }
            else if (e.Key == Key.A && UserName2.Text.ToString() == "Rec20181024952")
            {
                // Reveals RECBtn only for the A key while UserName2 holds that same fixed account
                // name.
                RECBtn.Visibility = Visibility.Visible;
            }
        }

        //点击空白区域隐藏列表
        private void Grid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            UserList.Visibility = Visibility.Hidden;
            PassWordGrd.Visibility = Visibility.Visible;
        }

        private void UserName_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UserList.Visibility = Visibility.Hidden;
            PassWordGrd.Visibility = Visibility.Visible;
        }
        //列表删除按钮
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Each list row's delete button carries its LoginUserModel as DataContext. A null
            // UserID becomes an empty string, and single quotes are doubled inside the SQL
            // literal. Removing the entry from the bound collection updates the list.
            LoginUserModel lum = (sender as Button).DataContext as LoginUserModel;
            ServeDataBase Sd = new ServeDataBase();
            Sd.Open();
            List<String> Sql = new List<string>();
            Sql.Add("DELETE FROM User WHERE User_Number = '" + (lum.UserID ?? "").Replace("'", "''") + "'");
            Sd.batchSql(Sql);
            Sd.Close();
            User_Name_List.Remove(lum);
        }

        //切换教育网登录
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoginType.SelectedIndex = 1;
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            LoginType.SelectedIndex = 0;
        }

        /// <summary>
        /// Running after the first render means the window is already visible while the synchronous
        /// ping blocks.
        /// </summary>
        private void 登录_ContentRendered(object sender, EventArgs e)
        {
            PingDetection();
        }



        //网络异常延迟处理
        public void PingDetection()
        {
            // On failure a one-second timer retries. Each tick stops the timer first so pings do
            // not overlap, restarts it on another failure, and starts the version task on success.
            // The timer runs on pool threads, so retries continue while the blocking message box
            // is open.
            if (!WindowAPIServe.PingIp())
            {
                Application.Current.Dispatcher.Invoke(() => this.VLab.Content = "网络异常");
                Application.Current.Dispatcher.Invoke(() => this.VLab.Visibility = Visibility.Visible);
                System.Timers.Timer tim = new System.Timers.Timer(1000);
                tim.Elapsed += (a, b) =>
                {
                    tim.Stop();
                    if (WindowAPIServe.PingIp() == true)
                    {
                        Application.Current.Dispatcher.Invoke(() => this.VLab.Content = "版本检测中...");
                        Application.Current.Dispatcher.Invoke(() => this.VLab.Visibility = Visibility.Visible);
                        try
                        {
                            // The continuation runs Continue on a pool thread, which is why
                            // Continue touches VLab through the dispatcher.
                            clientInfoTask.Start();
                            clientInfoTask.ContinueWith(Continue);//继续
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        tim.Close();
                    }
                    else
                    {
                        tim.Start();
                    }
                };
                tim.Start();
                MessageBox.Show("网络异常");
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => this.VLab.Content = "版本检测中...");
                Application.Current.Dispatcher.Invoke(() => this.VLab.Visibility = Visibility.Visible);
                try
                {
                    clientInfoTask.Start();
                    clientInfoTask.ContinueWith(Continue);//继续
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        private void 登录_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }


        private static ServeRespone GetClientInfo()
        {
            return ServeCloud.ClientInfo();
        }

        //调用
        public void Continue(Task<ServeRespone> srs)
        {
            try
            {

                Application.Current.Dispatcher.Invoke(() => this.VLab.Visibility = Visibility.Hidden);
                ServeRespone ssr = srs.Result;
                // Status 500 returns silently. Any other non-200 status shows the server message
                // and offers the download page.
                if (ssr.Status_Code != "200")
                {
                    if (ssr.Status_Code == "500")
                    {
                        return;
                    }
                    else
                    {
                        if (MessageBox.Show(ssr.Message, "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            System.Diagnostics.Process.Start("http://cloud-disk.example/download");
                        }
                    }
                    return;
                }
                Dictionary<string, object> DicData = (Dictionary<string, object>)ssr.Entity;
                // This path passes the updater a client/info URL, where the OemPlus path passes
                // test/client/info.
                if (ClientSystem.Version != Convert.ToString(DicData["current_version"]))
                {
                    if (Convert.ToBoolean(DicData["is_upgrade"]) == true)
                    {
                        this.UpDatePage(ssr);
                        System.Diagnostics.Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\RecUpDate.exe", valrarex.Properties.Resources.Url1 + "client/info|" + ClientSystem.Version);
                        //启动升级程序路径
                        Environment.Exit(0);
                        //关闭客户端
                    }
                    else
                    {
                        if (MessageBox.Show(ssr.Message, "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            this.UpDatePage(ssr);
                            System.Diagnostics.Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\RecUpDate.exe", valrarex.Properties.Resources.Url1 + "client/info|" + ClientSystem.Version);
                            //启动升级程序路径
                            Environment.Exit(0);
                            //关闭客户端
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches the InvalidDataException from a failed MD5 check in
                // UpDatePage, so the client stays open and no updater is started.
                MessageBox.Show("客户端更新失败：" + ex.Message, "提示", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// update_package goes through Base64 then UTF-8 decoding three times before it is parsed
        /// as JSON. MaxJsonLength is set to the text length so large packages are not rejected by
        /// the serializer's default limit.
        /// </summary>
        public void UpDatePage(ServeRespone ssr)
        {
            Dictionary<string, object> DicData = (Dictionary<string, object>)ssr.Entity;
            string packageText;
            packageText = DicData["update_package"].ToString();
            byte[] packageBytes = Convert.FromBase64String(packageText);
            packageText = Encoding.UTF8.GetString(packageBytes);
            packageBytes = Convert.FromBase64String(packageText);
            packageText = Encoding.UTF8.GetString(packageBytes);
            packageBytes = Convert.FromBase64String(packageText);
            packageText = Encoding.UTF8.GetString(packageBytes);
            JavaScriptSerializer Json = new JavaScriptSerializer();
            Json.MaxJsonLength = packageText.Length;
            Dictionary<string, object> updatePackage = Json.Deserialize<Dictionary<string, object>>(packageText);
            // Each client_package entry is a dictionary with file_download, file_path, file_md5
            // and file_size keys.
            System.Collections.ArrayList clientPackage = updatePackage["client_package"] as System.Collections.ArrayList;
            Dictionary<string, object> clientSqls = updatePackage["client_sqls"] as Dictionary<string, object>;
            List<Load_File_Model> folders = new List<Load_File_Model>();
            List<Load_File_Model> files = new List<Load_File_Model>();

            foreach (Dictionary<string, object> packageFile in clientPackage)
            {
                Load_File_Model Lmf = new Load_File_Model();
                Lmf.File_Url = packageFile["file_download"].ToString();
                // file_path is appended to the RecUpDate root, and an entry that resolves outside
                // it is skipped. For example, "..\x.exe" resolves to Rec\x.exe, which is not under
                // Rec\RecUpDate\.
                Lmf.Local_Address = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\" + packageFile["file_path"].ToString();
                if (!IsInsideFolder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate", Lmf.Local_Address))
                {
                    continue;
                }
                Lmf.UpLoadHash = packageFile["file_md5"].ToString();
                Lmf.File_Size = Convert.ToInt64(packageFile["file_size"]);
                // An empty file_md5 marks a directory entry; every other entry is a file to
                // download.
                if (Lmf.UpLoadHash == "")
                {
                    folders.Add(Lmf);
                }
                else
                {
                    files.Add(Lmf);
                }
            }
            // Folders are created first, then old copies of all files are deleted, then downloads
            // begin, so every target directory exists before a file is written.
            foreach (Load_File_Model Lmf in folders)
            {
                if (Directory.Exists(Lmf.Local_Address) == false)
                {
                    Directory.CreateDirectory(Lmf.Local_Address);
                }
            }
            foreach (Load_File_Model Lmf in files)
            {
                if (File.Exists(Lmf.Local_Address))
                {
                    File.Delete(Lmf.Local_Address);
                }
            }
            foreach (Load_File_Model Lmf in files)
            {

                // Each 512-byte chunk is both written and fed to the running MD5. The zero-length
                // TransformFinalBlock finalises the hash so md5.Hash can be read afterwards.
                MD5 md5 = new MD5CryptoServiceProvider();
                using (FileStream fs = new FileStream(Lmf.Local_Address, FileMode.Create, FileAccess.Write))//创建写入文件 
                {
                    HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(Lmf.File_Url);
                    using (HttpWebResponse httpWebResponse = webRequest.GetResponse() as HttpWebResponse)
                    {
                        Stream responseStream = httpWebResponse.GetResponseStream();
                        byte[] bArr = new byte[512];
                        int size = responseStream.Read(bArr, 0, bArr.Length);
                        while (size > 0)
                        {
                            fs.Write(bArr, 0, size);
                            md5.TransformBlock(bArr, 0, size, null, 0);
                            size = responseStream.Read(bArr, 0, bArr.Length);
                        }
                        md5.TransformFinalBlock(bArr, 0, 0);
                        fs.Close();
                        fs.Dispose();
                        responseStream.Close();
                        responseStream.Dispose();
                        httpWebResponse.Close();
                        httpWebResponse.Dispose();
                    }
                }
                //下载内容与更新包给出的md5不符时删除该文件，不启动升级程序
                if (!string.Equals(BitConverter.ToString(md5.Hash).Replace("-", ""), Lmf.UpLoadHash, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(Lmf.Local_Address);
                    throw new InvalidDataException("更新文件校验失败：" + Lmf.File_Url);
                }
            }
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\MainPath"))
            {
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\MainPath");
            }
            // Records the client's startup directory as raw UTF-8 bytes with no byte-order mark in
            // RecUpDate\MainPath.
            FileStream mainPathFile = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\RecUpDate\\MainPath", FileMode.Create, FileAccess.Write);//保存走的路径
            string startupPath = System.Windows.Forms.Application.StartupPath;
            byte[] startupPathBytes = Encoding.UTF8.GetBytes(startupPath);
            mainPathFile.Write(startupPathBytes, 0, startupPathBytes.Length);
            mainPathFile.Close();
            mainPathFile.Dispose();
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, so ".." segments are resolved before the
        /// check. The trailing separator stops a sibling such as RecUpDate2\x from passing a plain
        /// prefix match. The comparison ignores case, and a path GetFullPath rejects returns false,
        /// which skips the entry.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string root = Path.GetFullPath(baseFolder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
