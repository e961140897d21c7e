/*
 * Settings dialog that loads the startup flag and the upload and download thread counts from the
 * shared MainWindow.ClientS and MainWindow.User state and lets the user switch tabs and edit the
 * counts. On save it writes the counts to the User table, updates the same shared state, and
 * creates or deletes a Startup-folder shortcut. Save runs in one try block, failures are shown in
 * a message box, and the window closes either way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using valrarex.Models;
using valrarex.Serves;
using valrarex.ViewModels;
using IWshRuntimeLibrary;
using System.IO;
using System.Runtime.InteropServices;

namespace valrarex.View
{
    /// <summary>
    /// Setting.xaml 的交互逻辑
    /// </summary>
    public partial class Setting : Window
    {
        SettingVM SVM = new SettingVM();
        public Setting()
        {
            InitializeComponent();
            //读取设置中的最大上传下载线程
            IsStartCB.IsChecked = MainWindow.ClientS.Starting;
            Up_Count.Text = MainWindow.User.UpLoadCount.ToString();
            Down_Count.Text = MainWindow.User.DownLoadCount.ToString();
            this.DataContext = SVM;

        }
        #region 共用界面事件
        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 拖动界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        /// <summary>
        /// 切换标签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftBtnSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem listboxitem = sender as ListBoxItem;
            // Uid "基本" selects tab 0 and "传输" tab 1; any other Uid, including null, falls to tab
            // 2.
            switch (listboxitem.Uid)
            {
                case "基本":
                    SettingTab.SelectedIndex = 0;
                    break;
                case "传输":
                    SettingTab.SelectedIndex = 1;
                    break;
                default:
                    SettingTab.SelectedIndex = 2;
                    break;
            }

        }
        /// <summary>
        /// 字数限制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox com = sender as ComboBox;
            try
            {
                // Clamps the typed count to 1..6: "9" becomes "6", "0" becomes "1"; values already
                // in range are left as typed.
                if (Int32.Parse(com.Text.ToString()) > 6)
                {
                    com.Text = "6";
                }
                else if (Int32.Parse(com.Text.ToString()) < 1)
                {
                    com.Text = "1";
                }
            }
            catch (Exception ex)
            {
                // Text that Int32.Parse rejects, such as empty text, letters or a number beyond
                // Int32, is reset to 1.
                com.Text = "1";
            }
        }
        #endregion
        /// <summary>
        /// 保存设置功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                ServeDataBase DB = new ServeDataBase();
                DB.Open();
                List<string> sql = new List<string>();
                // Convert.ToInt32 throws on non-numeric text, so the catch below reports it before
                // any SQL runs.
                int upCount = Convert.ToInt32(Up_Count.Text);
                int downCount = Convert.ToInt32(Down_Count.Text);
                // Single quotes are doubled so the number stays inside the quoted SQL literal
                // below.
                string userNumber = Convert.ToString(MainWindow.User.User_Number).Replace("'", "''");
                // Each save also sets BackupsCount to 3 for this user.
                sql.Add("UPDATE User SET UpLoadCount = '" + upCount + "' , DownLoadCount = '" + downCount + "',BackupsCount = '3' WHERE User_Number = '" + userNumber + "'");
                DB.batchSql(sql);
                DB.Close();
                // The shared User copy is updated only after the database write returns, so a
                // failed write leaves the old counts in memory.
                MainWindow.User.UpLoadCount = upCount;
                MainWindow.User.DownLoadCount = downCount;
                // The shortcut handling below reads this freshly stored flag; the flag itself is
                // not written to the database here.
                MainWindow.ClientS.Starting = Convert.ToBoolean(IsStartCB.IsChecked);
                //读取本地开机启动文件是否存在
                var startupPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), string.Format("{0}.lnk", "valrarex.exe"));
                ////如果开机启动选项checkbox为是同时开机启动文件不存在
                if (MainWindow.ClientS.Starting && !System.IO.File.Exists(startupPath))
                {
                    //使用对应的COM对象的类型，获取COM对象类型
                    Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
                    //创建COM实例对象并且将类型在该COM对象中实现
                    dynamic shell = Activator.CreateInstance(shellType);
                    //添加一个快捷方式
                    IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(startupPath);
                    // The shortcut targets valrarex.exe in the running application's folder; an
                    // existing shortcut is left as it is when the flag is on.
                    shortcut.TargetPath = System.Windows.Forms.Application.StartupPath + "\\" + "valrarex.exe";
                    shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.StartupPath + "\\" + "valrarex.exe");
                    shortcut.WindowStyle = 1;
                    shortcut.Save();

                }
                else if (!MainWindow.ClientS.Starting)
                {
                    //关闭时删除开机启动文件
                    System.IO.File.Delete(startupPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // Runs on success and failure alike, so a failed save still closes the dialog and
                // its edits are lost.
                Close();
            }
        }
    }
}
