/*
 * A WPF window for browsing one share described by a ShareModel. It loads the share's sharer names
 * and constraints and lists the share's files in File_List. From there the user can move through
 * folders, open or preview files, copy the link and password, save ticked items into their own
 * cloud, and download them. Folder navigation keeps a breadcrumb list (Number_List) in step with
 * SPM.SFI: opening a folder appends an entry, clicking a breadcrumb trims the list, and
 * UpDateAddress redraws the address bar after each change. Listings, previews and downloads go
 * through ServeCloud, LoadPageControl and MainPageControl, with IsForMeShare choosing between two
 * sets of share calls. Downloads for IsForMeShare shares are split into files and folders and run
 * on thread-pool tasks, with local paths checked by IsInsideFolder against the chosen folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Newtonsoft.Json;
using System.Timers;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;
using valrarex.Models;
using valrarex.Serves;
using valrarex.Controls;

namespace valrarex.View
{
    /// <summary>
    /// BrowseShare.xaml 的交互逻辑
    /// </summary>
    public partial class BrowseShare : Window
    {
        /// <summary>
        /// Last video player opened from this window; Window_Closing closes it so playback does not
        /// outlive the window.
        /// </summary>
        public VideoPlayer vmp;
        /// <summary>
        /// Last image preview opened; unlike vmp, it is not closed in Window_Closing.
        /// </summary>
        public ImagePreview imp;
        /// <summary>
        /// Breadcrumb path, root first. Index 0 is the back entry with a null Key, which
        /// Label_MouseDown maps to the parent folder. The constructor adds the root entry with Key
        /// "0" at index 1, and OpenFileOrFolder appends one entry per folder opened, so the last
        /// entry is the folder shown.
        /// </summary>
        List<ADModel> Number_List = new List<ADModel>() { new ADModel(null, "返回上一级", Visibility.Visible) };
        /// <summary>
        /// Share being browsed; its SFI collection holds the current listing given to File_List,
        /// and its check list tracks ticked rows.
        /// </summary>
        ShareModel SPM=null;
        List<File_Info_Model> Locks = new List<Models.File_Info_Model>();
        /// <summary>
        /// Each copy timer closes its popup 1500 ms after a copy; AutoReset is left at its default,
        /// so the Elapsed handler stops the timer after its first tick.
        /// </summary>
        Timer copyUrlTimer = new Timer(1500);
        Timer copyPasswordTimer = new Timer(1500);
        public BrowseShare(ShareModel SPM)
        {
            this.SPM = SPM;
            // SPM must be set before shareInfo reads it. shareInfo runs before DataContext is set,
            // so the sharer names and constraint fields are already filled when the bindings first
            // read SPM.
            shareInfo();
            this.InitializeComponent();
            this.DataContext = SPM;
            File_List.ItemsSource = SPM.SFI;
            // Index 1 is the root; with only the back entry and the root present, UpDateAddress
            // collapses the back entry.
            Number_List.Add(new ADModel("0", "全部文件", Visibility.Visible));
            UpDateAddress();
            // An empty listing hides the link and password controls; Window_ContentRendered then
            // reports the share as deleted.
            if (this.SPM.SFI.Count <= 0)
            {
                Share_Url_1.Visibility = Visibility.Collapsed;
                Copy_Password.Visibility = Visibility.Collapsed;
                Password_1.Visibility = Visibility.Collapsed;
                CopyShareUrl.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Fetches the share details and writes them into SPM. A for-me share is looked up with its
        /// current constraint, which is then replaced by a new one filled from the response. A
        /// non-200 response leaves SPM untouched and shows the error.
        /// </summary>
        public void shareInfo()
        {
            ServeRespone SR = null;
            if (SPM.IsForMeShare)
            {
                SR = ServeCloud.GetFMShareInfo(SPM.Share_Number, SPM.share_constraint);
            }
            else
            {
                SR = ServeCloud.GetShareInfo(SPM.Share_Number);
            }
            if (SR.Status_Code == "200")
            {
                var entity = SR.Entity as Dictionary<string, object>;
                // Names are joined with a full-width comma and the trailing comma is cut off; for
                // example, sharers a and b give "a，b". With no sharers the value stays empty.
                SPM.Share_Sharers = "";
                if (entity.ContainsKey("share_sharers"))
                {
                    foreach (Dictionary<string, object> dest in (entity["share_sharers"] as System.Collections.ArrayList))
                    {
                        SPM.Share_Sharers += Convert.ToString(dest["sharer_name"]) + "，";
                    }
                    if (SPM.Share_Sharers != "")
                    {
                        SPM.Share_Sharers = SPM.Share_Sharers.Remove(SPM.Share_Sharers.Length - 1);
                    }
                }
                // The constraint is rebuilt from scratch, so ip and host end up null when the
                // response lacks them.
                SPM.share_constraint = new share_constraint();
                // Any parse failure is swallowed, leaving whichever fields were set before the
                // throw. Examples are a missing share_constraint entry, a value that is not a
                // dictionary, or a null password.
                try
                {
                    Dictionary<string, object> share_constraint = entity["share_constraint"] as System.Collections.Generic.Dictionary<string, object>;
                    // Only the string items of each array are kept; a value that is not an
                    // ArrayList gives null through the ?. operator.
                    SPM.share_constraint.ip = share_constraint.ContainsKey("ip") ? (share_constraint["ip"] as ArrayList)?.OfType<string>().ToList() : null;
                    SPM.share_constraint.host = share_constraint.ContainsKey("host") ? (share_constraint["host"] as ArrayList)?.OfType<string>().ToList() : null;
                    // The date goes into SPM.Data and the password into SPM.Password, not into the
                    // constraint object.
                    SPM.Data = share_constraint.ContainsKey("date") ? Convert.ToString(share_constraint["date"]) : null;
                    SPM.Password = share_constraint.ContainsKey("password") ? share_constraint["password"].ToString() : null;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                ServeCloud.ExceptionMessage(SR, this);
            }
        }
        
        /// <summary>
        /// Runs once the window's content has first been drawn, so the deleted-share message
        /// appears over a visible window.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (SPM.SFI.Count == 0)
            {
                new MyMessageBox(null, "分享文件已被删除", this).Show();
            }
        }

        /// <summary>
        /// Closing through this button resets SPM's selection and empties SPM.SFI, so the share
        /// model keeps no listing or ticks. Window_Closing does none of this.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SPM.ResourceChecked = false;
            SPM.CheckListClear();
            SPM.SFI.Clear();
            this.Close();
        }
        /// <summary>
        /// Copies the share link and confirms the copy by reading the clipboard back; the popup
        /// reports success only when the read-back matches.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            bool copyFailed = true;
            try
            {
                // Clipboard calls can throw, for example while another process holds the clipboard
                // open.
                Clipboard.SetText(Share_Url_1.Text);
                copyFailed = Clipboard.GetText() != Share_Url_1.Text;
                if (!copyFailed)
                {
                    CopyUrl.IsOpen = true;
                    CopyUrlTB.Text = "复制链接成功";
                    // The Elapsed handler is hooked on each copy and unhooks itself after it
                    // fires, so the popup closes once per copy.
                    copyUrlTimer.Elapsed += CopyUrlTimer_Elapsed;
                    copyUrlTimer.Start();
                }
                else
                {
                    CopyUrl.IsOpen = true;
                    CopyUrlTB.Text = "复制链接失败";
                    copyUrlTimer.Elapsed += CopyUrlTimer_Elapsed;
                    copyUrlTimer.Start();
                }
            }
            catch (Exception)
            {
                // copyFailed is still true if SetText or GetText threw, so an exception before the
                // comparison reports failure, while one after it keeps the earlier result.
                if (!copyFailed)
                {
                    CopyUrl.IsOpen = true;
                    CopyUrlTB.Text = "复制链接成功";
                    copyUrlTimer.Elapsed += CopyUrlTimer_Elapsed;
                    copyUrlTimer.Start();
                }
                else
                {
                    CopyUrl.IsOpen = true;
                    CopyUrlTB.Text = "复制链接失败";
                    copyUrlTimer.Elapsed += CopyUrlTimer_Elapsed;
                    copyUrlTimer.Start();
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer fires on a thread-pool thread, so the tooltip must be closed through
        /// the dispatcher. The timer is stopped so the tooltip closes once per copy, and the handler
        /// is unhooked because each copy hooks it again.
        /// </summary>
        private void CopyUrlTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() => CopyUrl.IsOpen = false));
            }
            catch (Exception)
            {
            }
            copyUrlTimer.Stop();
            copyUrlTimer.Elapsed -= CopyUrlTimer_Elapsed;
        }

        /// <summary>
        /// Same flow as Button_Click_1, applied to the share password, with its own popup and
        /// timer.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            bool copyFailed = true;
            try
            {
                Clipboard.SetText(Password_1.Text);
                copyFailed = Clipboard.GetText() != Password_1.Text;
                if (!copyFailed)
                {
                    CopyPassWord.IsOpen = true;
                    CPWTB.Text = "复制密码成功";
                    copyPasswordTimer.Elapsed += CopyPasswordTimer_Elapsed;
                    copyPasswordTimer.Start();
                }
                else
                {
                    CopyPassWord.IsOpen = true;
                    CPWTB.Text = "复制密码失败";
                    copyPasswordTimer.Elapsed += CopyPasswordTimer_Elapsed;
                    copyPasswordTimer.Start();
                }
            }
            catch (Exception)
            {
                if (!copyFailed)
                {
                    CopyPassWord.IsOpen = true;
                    CPWTB.Text = "复制密码成功";
                    copyPasswordTimer.Elapsed += CopyPasswordTimer_Elapsed;
                    copyPasswordTimer.Start();
                }
                else
                {
                    CopyPassWord.IsOpen = true;
                    CPWTB.Text = "复制密码失败";
                    copyPasswordTimer.Elapsed += CopyPasswordTimer_Elapsed;
                    copyPasswordTimer.Start();
                }
            }
        }
        /// <summary>
        /// Password counterpart of CopyUrlTimer_Elapsed: it closes the popup on the UI thread, then
        /// stops the timer and unhooks itself.
        /// </summary>
        private void CopyPasswordTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() => CopyPassWord.IsOpen = false));
            }
            catch (Exception)
            {
            }
            copyPasswordTimer.Stop();
            copyPasswordTimer.Elapsed -= CopyPasswordTimer_Elapsed;
        }

        /// <summary>
        /// Select-all box: copies SPM.ResourceChecked onto every row of the current listing.
        /// Ticking clears the check list first so each row is added once; unticking removes each
        /// row from it.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (SPM.ResourceChecked)
            {
                SPM.CheckListClear();
                foreach (var checkResource in SPM.SFI)
                {
                    checkResource.IsShareChecked = SPM.ResourceChecked;
                    SPM.CheckListAdd(checkResource);
                }
            }
            else
            {
                foreach (var checkResource in SPM.SFI)
                {
                    checkResource.IsShareChecked = SPM.ResourceChecked;
                    SPM.CheckListDelete(checkResource);
                }
            }
        }

        /// <summary>
        /// Keeps SPM's check list in step with one row's checkbox; unticking a row also clears the
        /// header box (CheckListDelete).
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (sender as CheckBox);
            File_Info_Model sfi = (ch.DataContext as File_Info_Model);
            if (!ch.IsChecked.Value)
            {
                SPM.CheckListDelete(sfi);
            }
            else
            {
                SPM.CheckListAdd(sfi);
            }
        }

        /// <summary>
        /// Lets the user drag the borderless window by this grid while the left button is held.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Removes the button's tooltip as soon as the button is initialized; Button_Initialized_1
        /// does the same for another button.
        /// </summary>
        private void Button_Initialized(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.ToolTip = null;
        }

        private void Button_Initialized_1(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.ToolTip = null;
        }

        /// <summary>
        /// Hover highlight for a name cell. The hand cursor marks only folders, yet clicking a file
        /// name still opens it through TextBlock_MouseLeftButtonDown.
        /// </summary>
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock tb = (sender as TextBlock);
            tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF2F92F2"));
            File_Info_Model sfi = tb.DataContext as File_Info_Model;
            if (sfi.Type == "folder")
            {
                tb.Cursor = Cursors.Hand;
            }
            else
            {
                tb.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Restores the name colour: red for a locked entry, grey otherwise. A cell without a
        /// File_Info_Model keeps the hover colour.
        /// </summary>
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock tb = (sender as TextBlock);
            File_Info_Model sfi = (tb.DataContext as File_Info_Model);
            if (sfi != null)
            {
                if (sfi.IsLock)
                {
                    tb.Foreground = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF424242"));
                }
            }
        }
        /// <summary>
        /// Navigates to the clicked breadcrumb. The current folder (the last entry) and the "…"
        /// placeholder, whose Key is empty, do nothing. The back entry has a null Key and resolves
        /// to the second-to-last entry, the parent. Example: with keys null, "0", "12", "34",
        /// clicking back loads "12" and trims the path to null, "0", "12".
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Label la = sender as Label;
            ADModel ad = la.DataContext as ADModel;
            string key = ad.Key;
            if (key != Number_List[Number_List.Count - 1].Key && key != "")
            {
                if (key == null)
                {
                    // This is reachable only while the back entry is visible, which UpDateAddress
                    // allows only with more than two entries, so Count - 2 is the parent folder.
                    key = Number_List[Number_List.Count - 2].Key;
                }
                ServeRespone SR=null;
                if (SPM.IsForMeShare)
                {
                    SR = ServeCloud.Get_SFI_FM(SPM.Share_Number, key, false, SPM.share_constraint);
                }
                else
                {
                    SR = ServeCloud.Get_SFI(SPM.Share_Number, key, false, SPM.share_constraint);
                }
                if (SR.Status_Code == "200")
                {
                    // On success, selection is reset and the rows of SPM.SFI are replaced in
                    // place, keeping the collection File_List was given.
                    SPM.CheckListClear();
                    SPM.ResourceChecked = false;
                    SPM.SFI.Clear();
                    foreach (File_Info_Model temp in (SR.Entity as List<File_Info_Model>))
                    {
                        SPM.SFI.Add(temp);
                    }
                    // Drops every entry after the clicked one, so the path ends at the folder
                    // opened. The list is trimmed only once the listing succeeds, so a failed
                    // request leaves the path unchanged.
                    for (int i = 0; i < Number_List.Count; i++)
                    {
                        if (Number_List[i].Key == key)
                        {
                            for (int j = Number_List.Count - 1; j > i; j--)
                            {
                                Number_List.RemoveAt(j);
                            }
                            break;
                        }
                    }
                    UpDateAddress();
                }
                else
                {
                    ServeCloud.ExceptionMessage(SR, this);
                }
            }
        }
        /// <summary>
        /// Rebuilds the address bar from Number_List. Beyond six entries, the painted copy keeps
        /// the first two and the last four and puts a "…" label with an empty Key at index 2. For
        /// example, keys null, 0, A, B, C, D, E, F paint as null, 0, …, C, D, E, F.
        /// </summary>
        private void UpDateAddress()
        {
            Address_Wrap.Children.Clear();
            List<ADModel> paint = new List<ADModel>();
            if (Number_List.Count>2)
            {
                Number_List[0].IsVis = Visibility.Visible;
            }
            else
            {
                Number_List[0].IsVis = Visibility.Collapsed;
            }
            foreach (var adm in Number_List)
            {
                paint.Add(adm);
            }
            if (Number_List.Count>6)
            {
                while (paint.Count>6)
                {
                    paint.RemoveAt(2);
                }
                paint.Insert(2, new ADModel("", "…", Visibility.Visible));
            }
            // Each entry gets a styled label whose DataContext is its ADModel. A "|" follows the
            // back entry when more than one entry comes after it, and a ">" follows every other
            // entry except the current folder, matched by Key.
            foreach (var adm in paint)
            {
                Label la = new Label();
                la.DataContext = adm;
                la.Style = this.Resources["LabelStyle1"] as Style;
                la.Margin = new Thickness() { Left = 5 };
                Address_Wrap.Children.Add(la);
                if (adm.Key == paint[0].Key)
                {
                    if (paint.Count - 2 > 0)
                    {
                        Label la2 = new Label();
                        la2.Padding = new Thickness() { Left = 0, Top = 0, Right = 0, Bottom = 0 };
                        la2.VerticalAlignment = VerticalAlignment.Center;
                        la2.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF2F92F2"));
                        la2.Content = "|";
                        la2.FontSize = 13;
                        la2.Margin = new Thickness() { Left = 5 };
                        Address_Wrap.Children.Add(la2);
                    }
                }
                else if (adm.Key != Number_List[Number_List.Count - 1].Key)
                {
                    Label la2 = new Label();
                    la2.Padding = new Thickness() { Left = 0, Top = 0, Right = 0, Bottom = 0 };
                    la2.VerticalAlignment = VerticalAlignment.Center;
                    la2.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF2F92F2"));
                    la2.Content = ">";
                    la2.FontSize = 13;
                    la2.Margin = new Thickness() { Left = 5 };
                    Address_Wrap.Children.Add(la2);
                }
            }
            
        }

        /// <summary>
        /// Underlines the text on hover; Lb_MouseLeave removes the underline.
        /// </summary>
        private void Lb_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock tb = (sender as TextBlock);
            tb.TextDecorations = TextDecorations.Underline;
        }

        private void Lb_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock tb = (sender as TextBlock);
            tb.TextDecorations = null;
        }

        /// <summary>
        /// Saves the ticked rows of the current listing into a folder the user picks in CloudTree;
        /// a null result means the dialog closed without a choice. Target "B_0" is sent as folder
        /// "0" with disk type backup, and "0" as folder "0" with disk type cloud. Any other ID is
        /// sent as is, with no disk type.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            CloudTree CT = new CloudTree();
            CT.ShowDialog();
            if (CT.resultCTM==null)
            {
                return;
            }
            Dictionary<string, string> Head = new Dictionary<string, string>();
            Head.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> Body = new Dictionary<string, string>();
            Body.Add("share_number", SPM.Share_Number);
            // The password field is sent whenever the constraint's password is not the empty
            // string.
            if (SPM.share_constraint.password!="")
            {
                Body.Add("share_password", SPM.share_constraint.password);
            }
            Body.Add("target_number", CT.resultCTM.File_ID == "B_0" ? "0" : CT.resultCTM.File_ID);
            if (CT.resultCTM.File_ID == "B_0")
            {
                Body.Add("disk_type", "backup");
            }
            else if (CT.resultCTM.File_ID == "0")
            {
                Body.Add("disk_type", "cloud");
            }
            List<Dictionary<string, string>> paramlist = new List<Dictionary<string, string>>();
            foreach (File_Info_Model temp in SPM.SFI)
            {
                if (temp.IsShareChecked)
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("share_resource_number", temp.File_ID);
                    // Every type other than folder is sent as "file".
                    param.Add("share_resource_type", temp.Type == "folder" ? "folder" : "file");
                    paramlist.Add(param);
                }
            }
            // The selection travels as one JSON string, e.g.
            // [{"share_resource_number":"12","share_resource_type":"file"}].
            Body.Add("paramslist", JsonConvert.SerializeObject(paramlist));
            ServeRespone SR = MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/saveResource", Head, Body);
            if (SR.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(SR, this);
                return;
            }
            // On success, the server's message is shown as is.
            MessageBox.Show(SR.Message);
        }

        /// <summary>
        /// Clicking a name opens that entry; cells without a File_Info_Model are ignored.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = (sender as TextBlock);
            File_Info_Model sfi = tb.DataContext as File_Info_Model;
            if (sfi != null)
            {
                OpenFileOrFolder(sfi);
            }
        }
        /// <summary>
        /// Opens one listing entry. A folder replaces the listing with its children and appends a
        /// breadcrumb. A file is previewed by type when the server allows preview, and otherwise
        /// offered for download. Any exception on either path ends in the same not-found message.
        /// </summary>
        private void OpenFileOrFolder(File_Info_Model sfi)
        {
            try
            {
                if (sfi.Type == "folder")
                {
                    ServeRespone SR = null;
                    if (SPM.IsForMeShare)
                    {
                        SR = ServeCloud.Get_SFI_FM(SPM.Share_Number, sfi.File_ID, false, SPM.share_constraint);
                    }
                    else
                    {
                        SR = ServeCloud.Get_SFI(SPM.Share_Number, sfi.File_ID, false, SPM.share_constraint);
                    }
                    if (SR.Status_Code == "200")
                    {
                        SPM.CheckListClear();
                        SPM.ResourceChecked = false;
                        SPM.SFI.Clear();
                        foreach (File_Info_Model temp in (SR.Entity as List<File_Info_Model>))
                        {
                            SPM.SFI.Add(temp);
                        }
                        // The breadcrumb is appended only after a successful listing, so a failed
                        // request leaves the path as it was.
                        Number_List.Add(new ADModel(sfi.File_ID, sfi.File_Name, Visibility.Visible));
                        UpDateAddress();
                    }
                    else
                    {
                        ServeCloud.ExceptionMessage(SR, this);
                    }
                }
                else
                {
                    // Locked files are never previewed; their lock reason is shown instead.
                    if (sfi.IsLock)
                    {
                        new MyMessageBox(null, sfi.Lock_Reason, this).Show();
                        return;
                    }
                    try
                    {
                        var preview = ServeCloud.GetSharePreview(sfi, SPM);

                        if (preview.IsPreView)
                        {
                            if (preview.Status_code == "200")
                            {
                                #region 图片 视频 音频 办公 其他
                                // Images open in a gallery of every image in the current listing.
                                // One request fetches URLs for all of them, keyed by File_ID, and
                                // the clicked image's index in that list picks the starting
                                // picture.
                                if (sfi.Type == "image")
                                {
                                    List<File_Info_Model> IMGs = new List<File_Info_Model>();
                                    foreach (var temp in SPM.SFI)
                                    {
                                        if (temp.Type == "image")
                                        {
                                            IMGs.Add(temp);
                                        }
                                    }
                                    var urlResponse = ServeCloud.GetShareDown(IMGs, SPM);
                                    if (urlResponse.Status_Code != "200")
                                    {
                                        ServeCloud.ExceptionMessage(urlResponse, this);
                                        return;
                                    }
                                    foreach (var img in IMGs)
                                    {
                                        // A File_ID missing from the response throws
                                        // KeyNotFoundException, which the surrounding catch
                                        // reports as a missing file.
                                        img.PreViewUrl = (urlResponse.Entity as Dictionary<string, object>)[img.File_ID].ToString();
                                    }
                                    imp = new ImagePreview(IMGs, sfi.ThisIndex(IMGs), this, SPM);
                                    imp.Show();
                                }
                                else if (sfi.Type == "video" || sfi.Type == "music")
                                {
                                    // Only the three listed extensions consult Transcode_Status;
                                    // every other video or music file plays straight from the
                                    // preview URL.
                                    if (sfi.File_Ext.Equals("3gptest", StringComparison.OrdinalIgnoreCase) || sfi.File_Ext.Equals("avitest", StringComparison.OrdinalIgnoreCase) || sfi.File_Ext.Equals("movtest", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // none, success and notran play the file; wait offers to
                                        // start transcoding; progess and fail only show a message;
                                        // any other status does nothing.
                                        switch (sfi.Transcode_Status)
                                        {
                                            case "none"://普通视频
                                                vmp = new VideoPlayer(preview.Url, this);
                                                vmp.Show();
                                                break;
                                            case "wait":
                                                if (MessageBox.Show("当前格式不支持播放，是否转码[107]", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                                {
                                                    // Only a failed transcode request is reported. On
                                                    // success nothing is shown and the file is not
                                                    // played.
                                                    var SR = ServeCloud.ShareVideoTranstate(SPM.Share_Number, SPM.share_constraint, sfi.File_ID);

                                                    if (SR.Status_Code != "200")
                                                    {
                                                        ServeCloud.ExceptionMessage(SR, null);
                                                    }
                                                }
                                                break;
                                            case "progess":
                                                MessageBox.Show("视频正在转码，请稍等");
                                                break;
                                            case "success":
                                                vmp = new VideoPlayer(preview.Url, this);
                                                vmp.Show();
                                                break;
                                            case "fail":
                                                MessageBox.Show("转码失败，无法播放");
                                                break;
                                            case "notran":
                                                vmp = new VideoPlayer(preview.Url, this);
                                                vmp.Show();
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        vmp = new VideoPlayer(preview.Url, this);
                                        vmp.Show();
                                    }
                                }
                                else if (sfi.Type == "document" || sfi.Type == "other")
                                {
                                    // Documents and other files hand the preview URL to
                                    // Process.Start.
                                    Process.Start(preview.Url);
                                }
                                #endregion
                            }
                            else
                            {
                                // The preview result is copied into a ServeRespone so the shared
                                // error display can show it.
                                ServeRespone serve = new ServeRespone();
                                serve.Status_Code = preview.Status_code;
                                serve.Message = preview.Message;
                                ServeCloud.ExceptionMessage(serve, this);
                            }
                        }
                        else
                        {
                            // Files without preview can be downloaded instead. Shares with
                            // IsForMeShare false use MainPageControl's cloud download; the others
                            // go through ShareResourceDownLoad.
                            if (MessageBox.Show("暂不支持此类文件，是否下载后查看？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                System.Windows.Forms.FolderBrowserDialog FBD = new System.Windows.Forms.FolderBrowserDialog();
                                System.Windows.Forms.DialogResult DR = FBD.ShowDialog();
                                if (DR == System.Windows.Forms.DialogResult.OK)
                                {
                                    string path = FBD.SelectedPath;
                                    List<File_Info_Model> File_Down_List = new List<File_Info_Model>();
                                    File_Down_List.Add(sfi);
                                    if (!SPM.IsForMeShare)
                                    {
                                        MainPageControl.DownLoad(File_Down_List, path, "cloud");
                                    }
                                    else
                                    {
                                        ShareResourceDownLoad(File_Down_List, path);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("目标文件不存在！");
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("目标文件不存在！");
            }
        }
        /// <summary>
        /// Downloads every checked item (SPM.IsCheckFIM) into a folder the user picks, once
        /// IsEfficacy returns 200; cancelling the folder dialog does nothing.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog FBD = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult DR = FBD.ShowDialog();
            if (DR == System.Windows.Forms.DialogResult.OK)
            {
                string path = FBD.SelectedPath;
                List<File_Info_Model> File_Down_List = new List<File_Info_Model>();
                foreach (File_Info_Model temp in SPM.IsCheckFIM)
                {
                    File_Down_List.Add(temp);
                }
                // For IsForMeShare shares, this check runs again inside ShareResourceDownLoad.
                ServeRespone SR = ServeCloud.IsEfficacy();
                if (SR.Status_Code != "200")
                {
                    ServeCloud.ExceptionMessage(SR, this);
                    return;
                }
                if (!SPM.IsForMeShare)
                {
                    MainPageControl.DownLoad(File_Down_List, path, "cloud");
                }
                else
                {
                    ShareResourceDownLoad(File_Down_List, path);
                }
            }
        }
        /// <summary>
        /// Splits the items into files and folders and starts one thread-pool task for each
        /// non-empty group. The call therefore returns before downloads finish, and the two groups
        /// run side by side. Each file's Local_Address becomes the chosen folder plus its name, and
        /// any name that would resolve outside that folder is dropped.
        /// </summary>
        public void ShareResourceDownLoad(List<File_Info_Model> L_FIM, string path)
        {
            ServeRespone SR = ServeCloud.IsEfficacy();
            if (SR.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(SR, this);
                return;
            }
            List<File_Info_Model> File_Down_List = new List<File_Info_Model>();
            List<File_Info_Model> Folder_Down_List = new List<File_Info_Model>();
            foreach (File_Info_Model temp in L_FIM)
            {
                if (temp.Type!="folder")
                {
                    string localAddress = path + "\\" + temp.File_Name;
                    // For example, path D:\dl with name ..\x.txt resolves to D:\x.txt, which does
                    // not start with D:\dl\ and is skipped.
                    if (!IsInsideFolder(path, localAddress))
                    {
                        continue;
                    }
                    temp.Local_Address = localAddress;
                    File_Down_List.Add(temp);
                }
                else
                {
                    Folder_Down_List.Add(temp);
                }
            }
            if (File_Down_List.Count != 0)
            {
                Task task1 = new Task(new Action(() => Down_Load_Share_File(File_Down_List)));
                task1.Start();
            }
            if (Folder_Down_List.Count != 0)
            {
                Task task1 = new Task(new Action(() => Down_Load_Share_Folder(Folder_Down_List,path)));
                task1.Start();
            }
        }

        /// <summary>
        /// Requests download URLs for all files in one call. Only the status of that response is
        /// checked here; on 200, the list is handed with SPM to LoadPageControl.Get_Down_Load_List.
        /// </summary>
        public void Down_Load_Share_File(List<File_Info_Model> File_Down_List)
        {
            List<string> temps = new List<string>();
            foreach (File_Info_Model temp in File_Down_List)
            {
                temps.Add(temp.File_ID);
            }
            var urlResponse = LoadPageControl.Get_Share_Down_Load_Url(SPM.Share_Number, SPM.share_constraint, temps);
            if (urlResponse.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(urlResponse, this);
                return;
            }
            LoadPageControl.Get_Down_Load_List(File_Down_List, SPM);
        }

        /// <summary>
        /// Fetches each folder's full tree with Get_SFI_FM (flag true plus the local root) and
        /// recreates it on disk. Folders are handled one after another; a failed listing or URL
        /// request shows the error and moves on to the next folder.
        /// </summary>
        public void Down_Load_Share_Folder(List<File_Info_Model> Folder_Down_List, string path)
        {
            ObservableCollection<File_Info_Model> File_Download = new ObservableCollection<File_Info_Model>();
            foreach (File_Info_Model temp in Folder_Down_List)
            {
                if (!IsInsideFolder(path, path + "\\" + temp.File_Name))
                {
                    continue;
                }
                temp.Local_Address = path + "\\" + temp.File_Name;
                string basePath = temp.Local_Address;
                int i = 0;
                // Picks a free name: if D:\dl\Photos exists, Photos(1), Photos(2) and so on are
                // tried in turn.
                while (Directory.Exists(temp.Local_Address))
                {
                    i++;
                    temp.Local_Address = basePath + "(" + i + ")";
                }
                ServeRespone SR = ServeCloud.Get_SFI_FM(SPM.Share_Number, temp.File_ID, true, SPM.share_constraint, temp.Local_Address);
                if (SR.Status_Code == "200")
                {
                    List<File_Info_Model> children = SR.Entity as List<File_Info_Model>;
                    List<File_Info_Model> childFiles = new List<File_Info_Model>();
                    foreach (var temp1 in children)
                    {
                        // Children whose Local_Address does not lie under this folder's local path
                        // are skipped.
                        if (!IsInsideFolder(temp.Local_Address, temp1.Local_Address))
                        {
                            continue;
                        }
                        if (temp1.Type == "folder")
                        {
                            // Subfolders are created up front, including empty ones, because only
                            // files go through the download queue.
                            Directory.CreateDirectory(temp1.Local_Address);
                        }
                        else
                        {
                            childFiles.Add(temp1);
                        }
                    }
                    // With no child files (an empty folder, or one holding only subfolders), a
                    // completed download record is written instead.
                    if (childFiles.Count != 0)
                    {
                            List<string> temps = new List<string>();
                            foreach (File_Info_Model tempFIM in childFiles)
                            {
                                temps.Add(tempFIM.File_ID);
                            }
                            var urlResponse = LoadPageControl.Get_Share_Down_Load_Url(SPM.Share_Number, SPM.share_constraint, temps);
                            if (urlResponse.Status_Code != "200")
                            {
                                ServeCloud.ExceptionMessage(urlResponse, this);
                                continue;
                            }
                            LoadPageControl.Get_Down_Load_List(childFiles, SPM);
                    }
                    else
                    {
                        Load_File_Model LF = new Load_File_Model();
                        LF.DisplayIco = "pack://application:,,,/valrarex;component/Resources/Main文件夹.png";
                        LF.File_Name = "(空)" + temp.File_Name;
                        LF.File_Size_Display = "0 KB/0 KB";
                        LF.Load_Speed = "0 KB/S";
                        LF.OverTime = DateTime.Now.ToString();
                        LF.Display_State = "下载完成";
                        // A new GUID, so entries made in one pass never share a progress ID.
                        LF.Progress_ID = Guid.NewGuid().ToString("N");
                        LF.Local_Address = temp.Local_Address;
                        LF.State = "完成";
                        LF.Progress_Type = "Down_Load";
                        string folderPath = LF.Local_Address;
                        // Creating subfolders above also creates this folder as their parent; in
                        // that case a name with a full-width suffix such as （1） is chosen and
                        // created.
                        i = 0;
                        while (Directory.Exists(folderPath))
                        {
                            i++;
                            folderPath = LF.Local_Address + "（" + i + "）";
                        }
                        LF.Local_Address = folderPath;
                        Directory.CreateDirectory(LF.Local_Address);

                        // The record is stored and then passed to LoadPage.
                        LoadPageControl.LoadDataBase("添加", new List<Load_File_Model>() { LF });
                        LoadPage.LoadPage_LoadQueEvent(LF);
                    }
                }
                else
                {
                    ServeCloud.ExceptionMessage(SR, this);
                }
            }
        }
        /// <summary>
        /// Returns true when target resolves to a path strictly under baseFolder. The trailing
        /// backslash on the root stops D:\dl from matching D:\dl2\x, and the base folder itself
        /// does not count. The comparison ignores case, and any path GetFullPath rejects counts as
        /// outside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string target)
        {
            try
            {
                string root = Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + "\\";
                string full = Path.GetFullPath(target);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Closes the last video player together with the window; the image preview is left open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (vmp != null)
            {
                vmp.Close();
            }
        }
    }
}
