/*
 * Creates or edits a file share in a dialog: with no ShareModel it builds a user, group or link
 * share for the given files, and with one it loads the share's sharers and constraints from the
 * server and edits them. shareInfo fills ShareUMList, ShareFor and the model before the controls
 * exist, FindMyGroups merges the caller's groups into ShareFor, and Window_ContentRendered binds
 * everything to the lists. Users are searched and picked into ShareUMList, groups are ticked in
 * ShareFor, and the confirm handler validates, sends create or edit, and writes results back into
 * the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using valrarex.Models;
using valrarex.Serves;

namespace valrarex.View
{
    /// <summary>
    /// Create_Share.xaml 的交互逻辑
    /// </summary>
    public partial class Create_Share : Window
    {
        //存放文件名/文件夹名
        ObservableCollection<File_Info_Model> SFI = new ObservableCollection<File_Info_Model>();
        //将搜索到的用户存入其中
        ObservableCollection<UserModel> UMList = new ObservableCollection<UserModel>();
        //分享给用户
        ObservableCollection<UserModel> ShareUMList = new ObservableCollection<UserModel>();
        //群组列表
        ObservableCollection<GroupModel> ShareFor = new ObservableCollection<GroupModel>();
        //全选按键
        ISC isc = new ISC(false);
        /// <summary>
        /// One of "user", "group" or otherwise a link share; it picks which sharers are sent and
        /// which panels show.
        /// </summary>
        string type = "";
        /// <summary>
        /// Null means create mode; otherwise the share being edited, which is updated in place
        /// after a successful edit.
        /// </summary>
        ShareModel SPM = null;
        public Create_Share(List<File_Info_Model> SFI, string type, ShareModel SPM = null)
        {
            // Must be set before shareInfo, which reads Share_Number and Share_Type from it.
            this.SPM = SPM;
            if (SPM != null)
            {
                // Runs before InitializeComponent, so it only fills collections and the model; in
                // group mode it must run before FindMyGroups so the already shared, checked groups
                // are there to be merged.
                shareInfo();
            }
            InitializeComponent();
            if (SPM == null)
            {
                CorUBtn.Content = "创建分享";
                // Any type other than "user" or "group" gets the link label, matching the "link"
                // branch of the confirm handler.
                ShareLT.Content = (type == "user" ? "用户分享" : (type == "group" ? "群组分享" : "链接分享"));
                if (type == "user")
                {
                    // User and group shares have no password field, so only link shares show the
                    // password input.
                    ShareSearchGrid.Visibility = Visibility.Visible;
                    passwordTitle.Visibility = Visibility.Collapsed;
                    Create_Share_Content_1.Visibility = Visibility.Collapsed;
                }
                else if (type == "group")
                {
                    ShareGroupList.Visibility = Visibility.Visible;
                    FindMyGroups();
                    passwordTitle.Visibility = Visibility.Collapsed;
                    Create_Share_Content_1.Visibility = Visibility.Collapsed;
                }
                // Copied into the window's own collection so the list binding sees it; in create
                // mode at least one file is needed because Window_ContentRendered reads SFI[0] for
                // the default title.
                foreach (File_Info_Model i in SFI)
                {
                    this.SFI.Add(i);
                }
                this.type = type;
            }
            else
            {
                CorUBtn.Content = "编辑分享";
                ShareLT.Content = (type == "user" ? "用户分享" : (type == "group" ? "群组分享" : "链接分享"));
                if (type == "user")
                {
                    ShareSearchGrid.Visibility = Visibility.Visible;
                    passwordTitle.Visibility = Visibility.Collapsed;
                    Create_Share_Content_1.Visibility = Visibility.Collapsed;
                }
                else if (type == "group")
                {
                    ShareGroupList.Visibility = Visibility.Visible;
                    FindMyGroups();
                    passwordTitle.Visibility = Visibility.Collapsed;
                    Create_Share_Content_1.Visibility = Visibility.Collapsed;
                }
                foreach (File_Info_Model i in SFI)
                {
                    this.SFI.Add(i);
                }
                this.type = type;
            }

            // Lets a click anywhere in the window close the open calendar.
            MouseDown += Create_Share_MouseDown;
        }
        /// <summary>
        /// 获取已分享信息
        /// </summary>
        public void shareInfo()
        {
            // The entity is a dictionary whose "share_sharers" is a list of dictionaries with
            // sharer_name, sharer_number and, for users, an optional sharer_avatar.
            ServeRespone Sres = ServeCloud.GetShareInfo(SPM.Share_Number);
            if (Sres.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(Sres, this);
            }
            else
            {
                Dictionary<string, Object> entity = Sres.Entity as Dictionary<string, Object>;
                if (SPM.Share_Type == "user")
                {
                    ArrayList sharers = entity["share_sharers"] as ArrayList;
                    foreach (Dictionary<string, Object> sharer in sharers)
                    {
                        UserModel user = new UserModel();
                        user.Name = sharer["sharer_name"].ToString();
                        user.User_Number = sharer["sharer_number"].ToString();
                        if (sharer.ContainsKey("sharer_avatar"))
                        {
                            user.Avatar = sharer["sharer_avatar"].ToString();
                        }
                        ShareUMList.Add(user);
                    }
                }
                else if (SPM.Share_Type == "group")
                {
                    ArrayList sharers = entity["share_sharers"] as ArrayList;
                    foreach (Dictionary<string, Object> sharer in sharers)
                    {
                        GroupModel gr = new GroupModel();
                        gr.Group_Name = sharer["sharer_name"].ToString();
                        gr.Group_Number = sharer["sharer_number"].ToString();
                        // Marked checked so FindMyGroups can tell these entries from the fresh
                        // server copies of the same groups.
                        gr.IsChecked = true;
                        ShareFor.Add(gr);
                    }
                }
                SPM.share_constraint = new share_constraint();
                // A missing or non-dictionary share_constraint throws inside this block and is
                // swallowed, leaving the new empty share_constraint and the model's earlier Data
                // and Password.
                try
                {
                    Dictionary<string, Object> constraint = entity["share_constraint"] as Dictionary<string, Object>;
                    SPM.share_constraint.ip = constraint.ContainsKey("ip") ? (constraint["ip"] as ArrayList)?.OfType<string>().ToList() : null;
                    SPM.share_constraint.host = constraint.ContainsKey("host") ? (constraint["host"] as ArrayList)?.OfType<string>().ToList() : null;
                    // The constraint's "date" key is stored in the model's Data field, which later
                    // fills Create_Date.
                    SPM.Data = constraint.ContainsKey("date") ? Convert.ToString(constraint["date"]) : null;
                    SPM.Password = constraint.ContainsKey("password") ? constraint["password"].ToString() : null;
                }
                catch(Exception)
                {

                }
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            File_List.ItemsSource = SFI;
            NameList.ItemsSource = UMList;
            ShareUserList.ItemsSource = ShareUMList;
            // In edit mode the title comes from the share and is made read-only below, since an
            // edit sends no title.
            Create_Share_Header_1.Text = SPM != null ? SPM.Share_Title : SFI[0].File_Name;
            ShareGroupList.ItemsSource = ShareFor;
            Click_All.DataContext = isc;

            if (SPM != null)
            {
                Create_Share_Header_1.IsReadOnly = true;
                Create_Share_Content_1.Text = SPM.Password;
                Create_Date.Text = SPM.Data;
            }
        }

        /// <summary>
        /// 创建分享，确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Creat_Share_Button_Click(object sender, RoutedEventArgs e)
        {
            if (Create_Share_Header_1.Text.ToString() == "")
            {
                MessageBox.Show("请输入分享标题", "提示", MessageBoxButton.OK);
                return;
            }
            else if (Create_Share_Header_1.Text.ToString().Length > 100)
            {
                MessageBox.Show("分享标题不能超过100个字数长度", "提示", MessageBoxButton.OK);
                return;
            }

            //将ObservableCollection]集合转化为List集合
            List<string> sfil = SFI.Select(sf => sf.File_ID).ToList();
            share_constraint sconst = new share_constraint();
            List<string> shareSharers, shareSharersNames;
            // A link share has no recipients, so both lists stay empty.
            if (type == "link")
            {
                shareSharers = new List<string>();
                shareSharersNames = new List<string>();
            }
            else if (type == "group")
            {
                // Only ticked groups count, including ones hidden by the search filter if they
                // were ticked before.
                shareSharers = ShareFor.Where(gr => gr.IsChecked).Select(gr => gr.Group_Number).ToList();
                shareSharersNames = ShareFor.Where(gr => gr.IsChecked).Select(gr => gr.Group_Name).ToList();
            }
            else
            {
                // Names are kept alongside numbers only to rebuild the model's display string
                // after an edit.
                shareSharers = ShareUMList.Select(ur => ur.User_Number).ToList();
                shareSharersNames = ShareUMList.Select(ur => ur.Name).ToList();
            }

            // Empty password or date leaves that constraint as the new share_constraint has it.
            if (Create_Share_Content_1.Text != "")
            {
                sconst.password = Create_Share_Content_1.Text.ToString();
            }
            if (Create_Date.Text != "")
            {
                // The picked text parses to midnight of that day, so choosing today is already
                // earlier than now and is rejected; only later days pass.
                if(Convert.ToDateTime(Create_Date.Text.ToString()) - DateTime.Now < (new TimeSpan(0, 0, 0)))
                {
                    MessageBox.Show("分享有效期不能为过去时间！");
                    return;
                }
                sconst.date = Create_Date.Text.ToString();
            }
            ServeRespone sres = null;
            if (SPM == null)
            {
                // Create sends title, files and type; edit only sends the share number, recipients
                // and constraints.
                sres = ServeCloud.Create_Share_Run(Create_Share_Header_1.Text, sfil, type, shareSharers, sconst);
            }
            else
            {
                sres = ServeCloud.Edit_Share_Run(SPM.Share_Number, shareSharers, sconst);
            }
            if (sres.Status_Code == "200")
            {
                MessageBox.Show(sres.Message, "提示", MessageBoxButton.OK);
                if (SPM != null)
                {
                    SPM.Share_Sharers = "";
                    foreach (string ss in shareSharersNames)
                    {
                        // Names are joined with a full-width comma and the trailing one removed,
                        // e.g. "A" and "B" give "A，B，" then "A，B".
                        SPM.Share_Sharers += ss + "，";
                    }
                    if (SPM.Share_Sharers != "")
                    {
                        SPM.Share_Sharers = SPM.Share_Sharers.Remove(SPM.Share_Sharers.Length - 1, 1);
                    }
                    SPM.Data = Create_Date.Text.ToString();
                    // Updating the passed model lets the caller's view show the new values without
                    // reloading.
                    SPM.Password = Create_Share_Content_1.Text.ToString();
                }
                this.Close();
            }
            else
            {
                ServeCloud.ExceptionMessage(sres, this);
            }
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 鼠标拖动效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 获取本人群组
        /// </summary>
        public void FindMyGroups()
        {
            // Called in group mode from the constructor, after shareInfo in edit mode.
            ServeRespone Pres = ServeCloud.FindUserGroup(null);
            if (Pres.Status_Code == "200")
            {
                List<GroupModel> groups = Pres.Entity as List<GroupModel>;
                foreach (GroupModel group in groups)
                {
                    ShareFor.Add(group);
                }
                if (SPM != null)
                {
                    // Collected into a separate list first so the outer loop does not walk
                    // ShareFor while items are removed from it.
                    List<GroupModel> checkedGroups = new List<GroupModel>();
                    foreach (GroupModel i in ShareFor)
                    {
                        if (i.IsChecked)
                        {
                            checkedGroups.Add(i);
                        }
                    }
                    foreach (GroupModel i in checkedGroups)
                    {
                        foreach (GroupModel s in ShareFor)
                        {
                            // Removes the first unchecked copy with the same group number, so a
                            // group already in the share stays once, ticked.
                            if (s.Group_Number == i.Group_Number && !s.IsChecked)
                            {
                                ShareFor.Remove(s);
                                // Stops the inner walk right after removing, since continuing to
                                // enumerate a changed ObservableCollection throws.
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                ServeCloud.ExceptionMessage(Pres, this);
            }
        }
        /// <summary>
        /// 用户搜索添加项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddShareFname(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Climbs three levels from the button to reach the ListBoxItem whose DataContext is
            // the user; changing the item template's nesting depth breaks this cast.
            DependencyObject parent1 =
                VisualTreeHelper.GetParent(btn);
            DependencyObject parent2 =
                VisualTreeHelper.GetParent(parent1);
            DependencyObject parent3 =
                VisualTreeHelper.GetParent(parent2);
            ListBoxItem lti = parent3 as ListBoxItem;
            UserModel user = lti.DataContext as UserModel;
            // Compares against the logged-in user held by MainWindow.
            if (user.User_Number == MainWindow.User.User_Number)
            {
                MessageBox.Show("不能给自己创建分享！");
                return;
            }

            foreach (var i in ShareUMList)
            {
                if (i.User_Number == user.User_Number)
                {
                    // A user already picked is ignored without a message.
                    return;
                }
            }
            ShareUMList.Add(user);
            NameList.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 快捷栏分享对象删除按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShareFnameBtn(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Same parent walk as AddShareFname but six levels up to the ListViewItem of the
            // chosen-users list.
            DependencyObject parent1 =
                VisualTreeHelper.GetParent(btn);
            DependencyObject parent2 =
                VisualTreeHelper.GetParent(parent1);
            DependencyObject parent3 =
                VisualTreeHelper.GetParent(parent2);
            DependencyObject parent4 =
                VisualTreeHelper.GetParent(parent3);
            DependencyObject parent5 =
                VisualTreeHelper.GetParent(parent4);
            DependencyObject parent6 =
                VisualTreeHelper.GetParent(parent5);
            ListViewItem lti = parent6 as ListViewItem;
            UserModel user = lti.DataContext as UserModel;

            ShareUMList.Remove(user);
        }
        /// <summary>
        /// 群组多选框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_All_Click(object sender, RoutedEventArgs e)
        {
            // Unticking select-all clears every group, hidden ones too.
            if (isc.IsChecked == false)
            {
                foreach (GroupModel g in ShareFor)
                {
                    g.IsChecked = isc.IsChecked;
                }
            }
            else
            {
                //全部取消
                foreach (GroupModel g in ShareFor)
                {
                    // Ticking select-all first clears all, then ticks only the groups the search
                    // filter leaves visible, so hidden groups end unticked.
                    g.IsChecked = false;
                }
                //批量选择
                foreach (GroupModel g in ShareFor)
                {
                    if (g.IsVisibility == Visibility.Visible)
                    {
                        g.IsChecked = isc.IsChecked;
                    }
                }
            }
        }
        //选中事件移除全选效果
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            // Unticking any single group drops the select-all state; ticking one leaves it
            // unchanged.
            if (c.IsChecked != true)
            {
                isc.IsChecked = false;
            }
        }
        /// <summary>
        /// 搜索群组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupName_TB_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t.Text.ToString() == "")
            {
                foreach (GroupModel g in ShareFor)
                {
                    g.IsVisibility = Visibility.Visible;
                }
            }
            else
            {
                foreach (GroupModel g in ShareFor)
                {
                    // Plain case-sensitive substring match, e.g. "dev" shows "devteam" but hides
                    // "Dev".
                    if (g.Group_Name.Contains(t.Text.ToString()))
                    {
                        g.IsVisibility = Visibility.Visible;
                    }
                    else
                    {
                        g.IsVisibility = Visibility.Collapsed;
                    }
                }
            }
        }
        //显示/关闭日期选择框
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (DateCal.Visibility == Visibility.Visible)
            {
                DateCal.Visibility = Visibility.Collapsed;
            }
            else
            {
                DateCal.Visibility = Visibility.Visible;
            }
        }
        //日期选择
        private void DateCal_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection raises this event too, with no date to take.
            if (DateCal.SelectedDate == null)
            {
                return;
            }
            // Month and day come without leading zeros and are padded below; index 0, the year, is
            // skipped, e.g. 5 March gives "3" and "5", then "03" and "05", joined as year-03-05.
            string[] parts = DateCal.SelectedDate.Value.ToString("yyyy/M/d", CultureInfo.InvariantCulture).Split('/');
            for (int i = 1; i < parts.Length; i++)
            {
                if (Convert.ToInt32(parts[i]) < 10)
                {
                    parts[i] = "0" + parts[i];
                }
            }
            Create_Date.Text = parts[0] + "-" + parts[1] + "-" + parts[2];
            DateCal.Visibility = Visibility.Collapsed;
        }

        //搜索用户
        private void UserSearch_Btn_Click(object sender, RoutedEventArgs e)
        {
            string name = User_Search.Text;
            ServeRespone Pres = ServeCloud.SearchUser(name);
            if (Pres.Status_Code == "200")
            {
                // Empties the bound collection in place so the list keeps the same source
                // instance.
                while (UMList.Count != 0)
                {
                    UMList.RemoveAt(UMList.Count - 1);
                }
                List<UserModel> users = Pres.Entity as List<UserModel>;
                if (users.Count != 0)
                {
                    foreach (var i in users)
                    {
                        foreach (var iu in ShareUMList)
                        {
                            if (i.User_Number == iu.User_Number)
                            {
                                // Users already picked show this label in the results.
                                i.BtnText = "已添加";
                            }
                        }
                        UMList.Add(i);
                    }
                }
                else
                {
                    // An empty result shows one placeholder row carrying the message in Email,
                    // with UVis collapsed.
                    UserModel noResult = new UserModel();
                    noResult.Email = "未搜索到相关结果";
                    noResult.UVis = Visibility.Collapsed;
                    UMList.Add(noResult);
                }
            }
            else
            {
                ServeCloud.ExceptionMessage(Pres, this);
            }
            // The list opens even after an error, showing whatever it held.
            NameList.Visibility = Visibility.Visible;
        }

        //解锁选择列表的快捷菜单栏
        private void UserSCM_Initialized(object sender, EventArgs e)
        {
            // Clears the search button's context menu once the menu is initialized.
            UserSearch_Btn.ContextMenu = null;
        }

        //关闭搜索列表
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            NameList.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// 提示无焦点自动关闭日期选择队列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Create_Share_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DateCal.Visibility == Visibility.Visible)
            {
                Point p = Mouse.GetPosition(DateGrid);
                // Positions are relative to DateGrid; only clicks right of the wider of field and
                // calendar, or below their combined height plus 5, close it, while negative
                // positions left of or above the grid leave it open.
                if (p.X > (DateGrid.ActualWidth > DateCal.ActualWidth? DateGrid.ActualWidth : DateCal.ActualWidth) || 
                    p.Y > DateCal.ActualHeight + DateGrid.ActualHeight + 5)
                {
                    DateCal.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// 当已存在过期时间时点击过期时间控件重新加载过期时间选择队列，否则无法改变值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Create_Date_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview handling runs before the text box takes the click, so clicking a filled date
            // field reopens the calendar.
            if (DateCal.Visibility == Visibility.Collapsed)
                DateCal.Visibility = Visibility.Visible;
        }

        private void TextBlock_Tips(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens a fixed external web page in the default browser; a failure to start it
                // shows the browser hint.
                string url = "http://www.gov.cn/zwgk/2013-02/08/content_2330133.htm";
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception)
            {
                MessageBox.Show("未找到默认浏览器。推荐使用Firefox、Chrome浏览器，并设置为默认浏览器");
            }
        }
    }
}
