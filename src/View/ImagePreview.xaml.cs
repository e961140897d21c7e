/*
 * Shows one picture at a time from a list of files in a window that can be dragged, fill the work
 * area, be minimized and be closed, with buttons to download, share, delete, step through the
 * pictures and show details. The constructor stores the list, the starting index and an optional
 * share model, and hides the share and delete buttons when a share model is given. Every picture
 * load runs on bgMeet: once the window has rendered, the worker calls CopyValue. CopyValue copies
 * the entry at index into FIM, which is the window's DataContext. It then fetches a missing
 * preview URL, fills IPD from the server's detail response and probes the preview URL. Stepping by
 * button or arrow key, and deleting, first change index and then start the worker, and the
 * completion handler starts it again when the shown file no longer matches the entry at index.
 * Entries the server reports with status 410 or 4104 are removed from the list while loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Forms;
using valrarex.Models;
using valrarex.ViewModels;
using valrarex.Serves;
using valrarex.Controls;
using System.IO;
using System.ComponentModel;
using System.Timers;
using System.Net;
using System.Collections.ObjectModel;

namespace valrarex.View
{
    /// <summary>
    /// ImagePreview.xaml 的交互逻辑
    /// </summary>
    public partial class ImagePreview : Window
    {
        /// <summary>
        /// 分享Model
        /// </summary>
        ShareModel SM = null;

        /// <summary>
        /// 图片的Model
        /// </summary>
        File_Info_Model FIM = new File_Info_Model();

        /// <summary>
        /// 图片的详情
        /// </summary>
        ImagePreDetailes IPD = new ImagePreDetailes();

        /// <summary>
        /// 图片列表
        /// </summary>
        public List<File_Info_Model> FIMS = new List<File_Info_Model>();

        /// <summary>
        /// 当前图片索引
        /// </summary>
        public int index
        {
            // No bounds check is made; each caller keeps the value between 0 and FIMS.Count - 1
            // before the worker reads it.
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        /// <summary>
        /// The single worker that runs CopyValue; its handlers are attached in
        /// Window_ContentRendered, so a start before that would run with no work handler.
        /// </summary>
        public BackgroundWorker bgMeet = new BackgroundWorker();

        private int _index = 0;

        private int fillsWorkArea = 0;
        /// <summary>
        /// Bounds saved just before the window fills the work area, read back by the restore branch
        /// of both toggles.
        /// </summary>
        private double width;
        private double hight;
        private double left;
        private double top;

        //分享按钮隐藏
        private System.Timers.Timer hideSharesTimer = new System.Timers.Timer(3000) { AutoReset = false };

        //分享按钮是否在其中
        private bool sharesIn = false;

        /// <summary>
        /// The owner defaults to the application's main window when none is passed; the picture is
        /// not loaded here but only after the window has rendered.
        /// </summary>
        public ImagePreview(List<File_Info_Model> FIMS, int index, Window window = null, ShareModel SM = null)
        {
            if (window == null)
            {
                this.Owner = System.Windows.Application.Current.MainWindow;
            }
            else
            {
                this.Owner = window;
            }
            InitializeComponent();


            this.SM = SM;
            this.FIMS = FIMS;
            this.index = index;
            this.DataContext = FIM;
            DetailsGrid.DataContext = IPD;
            hideSharesTimer.Elapsed += HideSharesTimer_Elapsed;
            // Each button gets a BtnImage holding a geometry parsed from a resource string, for
            // its template to bind BtnImgPath.
            ImgDownLoad.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_下载));
            SharesBtn.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_分享));
            ImgDelete.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_删除));
            ImgDetailes.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_详情));
            BeforeImg.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_上一张));
            NextImg.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_下一张));
            SharePB.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_免密分享));
            ShareUS.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_用户分享));
            ShareGR.DataContext = new BtnImage(System.Windows.Media.Geometry.Parse(Properties.Resources.ImagePre_群组分享));
            // A share model hides sharing and deleting, so only viewing, stepping, details and
            // download remain.
            if (this.SM != null)
            {
                SharesBtn.Visibility = Visibility.Collapsed;
                ImgDelete.Visibility = Visibility.Collapsed;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // fillsWorkArea is 0 while the window has its own bounds and 1 while it fills the
                // work area. The bounds are saved before filling so the second double-click can
                // restore them.
                if (fillsWorkArea == 0)
                {
                    // ActualWidth and ActualHeight are saved rather than Width and Height, so the
                    // restore gets the rendered size even when Width was never set explicitly.
                    width = this.ActualWidth;
                    hight = this.ActualHeight;
                    left = this.Left;
                    top = this.Top;
                    Rect rect = SystemParameters.WorkArea;
                    this.Left = rect.Left;
                    this.Top = rect.Top;
                    this.Width = rect.Width;
                    this.Height = rect.Height;
                    fillsWorkArea = 1;
                }
                else
                {
                    this.Left = left;
                    this.Top = top;
                    this.Width = width;
                    this.Height = hight;
                    fillsWorkArea = 0;
                }
            }
            else
            {
                // DragMove is skipped while the window fills the work area, so it stays fitted
                // there until it is restored.
                if (fillsWorkArea != 1)
                {
                    this.DragMove();
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Window_Closed, which disposes the hide timer and clears the main
            // page's reference.
            this.Close();
        }

        /// <summary>
        /// This is the same toggle as the double-click, and it shares fillsWorkArea and the saved
        /// bounds with it. The two must stay in step.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (fillsWorkArea == 0)
            {
                width = this.ActualWidth;
                hight = this.ActualHeight;
                left = this.Left;
                top = this.Top;
                Rect rect = SystemParameters.WorkArea;
                this.Left = rect.Left;
                this.Top = rect.Top;
                this.Width = rect.Width;
                this.Height = rect.Height;
                fillsWorkArea = 1;
            }
            else
            {
                this.Left = left;
                this.Top = top;
                this.Width = width;
                this.Height = hight;
                fillsWorkArea = 0;
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        //下载
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            //打开资源管理器获取路径
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // Nothing happens when the folder dialog is cancelled.
            DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The network check runs only after a folder is chosen; when it fails, a message
                // is shown and nothing is downloaded.
                if (!WindowAPIServe.PingIp())
                {
                    System.Windows.MessageBox.Show("网络链接出错");
                    return;
                }
                string folder = dialog.SelectedPath;
                List<File_Info_Model> li = new List<File_Info_Model>();
                li.Add(FIM);
                // Joins the folder and file name with a backslash, e.g. D:\Pics and a.jpg give
                // D:\Pics\a.jpg; this is set on FIM, so the next CopyValue pass overwrites it from
                // the list entry.
                FIM.Local_Address = folder + "\\" + FIM.File_Name;
                // For a share received by the user, a download URL is first requested for this one
                // file ID with the share number and constraint, and only a 200 goes on to queue
                // the download with the share model; other files go to MainPageControl.DownLoad
                // with the folder and disk type.
                if (SM != null && SM.IsForMeShare)//他人加密分享的文件下载
                {
                    List<string> fileIds = new List<string>();
                    fileIds.Add(li[0].File_ID);
                    ServeRespone sr = LoadPageControl.Get_Share_Down_Load_Url(SM.Share_Number, SM.share_constraint, fileIds);
                    if (sr.Status_Code != "200")
                    {
                        valrarex.Serves.ServeCloud.ExceptionMessage(sr, this);
                        return;
                    }
                    LoadPageControl.Get_Down_Load_List(li, SM);
                }
                else
                {
                    valrarex.Controls.MainPageControl.DownLoad(li, folder, FIM.Disk_Type);
                }
            }
        }

        //分享弹窗
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            List<File_Info_Model> li = new List<File_Info_Model>();
            li.Add(FIM);
            // The clicked button's Tag carries the share kind passed to Share_Run, so each button
            // wired to this handler needs a Tag set.
            System.Windows.Controls.Button b = sender as System.Windows.Controls.Button;
            MainWindow.MP.MpVM.Share_Run(b.Tag.ToString(), li);
        }

        //删除
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // The network check comes before the confirmation box, so no confirmation is asked
            // while offline.
            if (!WindowAPIServe.PingIp())
            {
                System.Windows.MessageBox.Show("网络链接出错");
                return;
            }
            if (System.Windows.MessageBox.Show("确定要删除吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                ObservableCollection<File_Info_Model> li = new ObservableCollection<File_Info_Model>();
                li.Add(FIM);
                // Sends the shown file to the server under the "recycle" operation; the list entry
                // is touched only after a 200.
                ServeRespone sr = ServeCloud.Operation("recycle", "", FIM.Disk_Type, li);
                if (sr.Status_Code == "200")
                {
                    // With more than one picture, the entry is removed and index stays, so the
                    // next picture slides into it; index moves back only when the last entry was
                    // removed. Example: 4 items at index 3 become 3 items at index 2.
                    if (FIMS.Count > 1)
                    {
                        FIMS.RemoveAt(index);
                        if (index > FIMS.Count - 1)
                        {
                            index--;
                        }
                        // The worker loads the item now at index; while it is still busy, its
                        // completion does.
                        if (!bgMeet.IsBusy)
                        {
                            bgMeet.RunWorkerAsync();
                        }
                        return;
                    }
                    // Reached only when the deleted picture was the only one, so the list is left
                    // as it was and the viewer closes.
                    this.Close();
                }
                else
                {
                    valrarex.Serves.ServeCloud.ExceptionMessage(sr, this);
                    return;
                }
            }
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Shows the share panel, unhooks this handler so entering again adds no second
            // MouseMove handler, and hooks the window's MouseMove to drive the hide timer.
            this.SharesSP.Visibility = Visibility.Visible;
            this.SharesBtn.MouseEnter -= Button_MouseEnter;
            this.MouseMove += ImagePreview_MouseMove;
        }

        private void SharesSP_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on each change of the panel's visibility and puts the handlers back to their
            // idle wiring: MouseEnter on the share button hooked, window MouseMove unhooked.
            SharesBtn.MouseEnter += Button_MouseEnter;
            this.MouseMove -= ImagePreview_MouseMove;
        }

        private void ImagePreview_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the pointer is over the panel the timer is stopped; a move anywhere else in
            // the window starts the 3000 ms one-shot countdown.
            if (sharesIn)
            {
                hideSharesTimer.Stop();
            }
            else
            {
                hideSharesTimer.Start();
            }
        }

        private void SharesSP_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Set and cleared by the panel's enter and leave events; only ImagePreview_MouseMove
            // reads it.
            sharesIn = true;
        }

        private void SharesSP_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            sharesIn = false;
        }

        //计时中，计时结束关闭分享窗口
        private void HideSharesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Elapsed is raised off the UI thread because no synchronizing object is set, so
                // the change is marshalled through the dispatcher; any exception from that call is
                // ignored.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => this.SharesSP.Visibility = Visibility.Collapsed));
            }
            catch (Exception)
            {

            }
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            // Toggles the details panel; Button_Click_9 only hides it.
            if (DetailsGrid.Visibility == Visibility.Collapsed)
            {
                DetailsGrid.Visibility = Visibility.Visible;

                return;
            }
            DetailsGrid.Visibility = Visibility.Collapsed;
        }

        //上一张
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            bool indexUnchanged = true;
            if (index > 0)
            {
                indexUnchanged = false;
                index--;
                // CancelAsync only sets a flag. If the previous run is still busy, RunWorkerAsync
                // throws and the catch returns with the index already moved;
                // BgMeet_RunWorkerCompleted then loads the picture at that index.
                if (bgMeet.IsBusy)
                {
                    bgMeet.CancelAsync();
                }
                try
                {
                    bgMeet.RunWorkerAsync();
                }
                catch (Exception)
                {
                    return;
                }
            }
            // indexUnchanged stays true only when the index could not move, so the first-picture
            // message appears only at the start of the list.
            if (indexUnchanged)
            {
                if (index == 0)
                {
                    this.Dispatcher.Invoke(new Action(() => new MyMessageBox(null, "已经是第一张图片啦！", this).Show()));
                }
            }
        }

        //下一张
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            bool indexUnchanged = true;
            // The same steps as Button_Click_7 in the other direction; the last-picture message
            // appears only when index already sits on the final entry.
            if (index < FIMS.Count - 1)
            {
                indexUnchanged = false;
                index++;
                if (bgMeet.IsBusy)
                {
                    bgMeet.CancelAsync();
                }
                try
                {
                    bgMeet.RunWorkerAsync();
                }
                catch (Exception)
                {
                    return;
                }
            }
            if (indexUnchanged)
            {
                if (index == FIMS.Count - 1)
                {
                    this.Dispatcher.Invoke(new Action(() => new MyMessageBox(null, "已经是最后一张图片啦！", this).Show()));
                }
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Right and Left step like the next and previous buttons, with the same busy-worker
            // handling, but show no message at either end of the list.
            if (e.Key == Key.Right)
            {
                if (index < FIMS.Count - 1)
                {
                    index++;
                    if (bgMeet.IsBusy)
                    {
                        bgMeet.CancelAsync();
                    }
                    try
                    {
                        bgMeet.RunWorkerAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
            else if (e.Key == Key.Left)
            {
                if (index > 0)
                {
                    index--;
                    if (bgMeet.IsBusy)
                    {
                        bgMeet.CancelAsync();
                    }
                    try
                    {
                        bgMeet.RunWorkerAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }

        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            DetailsGrid.Visibility = Visibility.Collapsed;
        }

        //复制当前图片的值到model
        public void CopyValue()
        {
            // Runs on bgMeet's thread and loads FIMS[index] on each pass. A pass ends with return,
            // except when the server reports the entry gone with 410 or 4104; then the entry is
            // removed and the loop tries the entry now at index. Every UI change goes through
            // Dispatcher.Invoke.
            while (true)
            {
                // The loading indicator is shown at the start of every pass and hidden once the
                // preview probe answers or fails.
                this.Dispatcher.Invoke(new Action(() => loading.Visibility = Visibility.Visible));

                // Fields are copied one by one into the same FIM instance, so the bindings on this
                // window keep pointing at one object.
                FIM.Type = FIMS[index].Type;
                FIM.Cloud_Address = FIMS[index].Cloud_Address;
                FIM.Disk_Type = FIMS[index].Disk_Type;
                FIM.Father_ID = FIMS[index].Father_ID;
                FIM.Local_Address = FIMS[index].Local_Address;
                FIM.File_Ext = FIMS[index].File_Ext;
                FIM.File_Hash = FIMS[index].File_Hash;
                FIM.File_ID = FIMS[index].File_ID;
                FIM.File_Name = FIMS[index].File_Name;
                FIM.File_Size = FIMS[index].File_Size;
                FIM.File_Size_Display = FIMS[index].File_Size_Display;
                FIM.DisplayIco = FIMS[index].DisplayIco;
                FIM.File_T_Name = FIMS[index].File_T_Name;
                FIM.Last_Alter_Time = FIMS[index].Last_Alter_Time;
                FIM.Lock_Reason = FIMS[index].Lock_Reason;
                FIM.ReadOnly = FIMS[index].ReadOnly;
                FIM.ReadOrEditOrPlay = FIMS[index].ReadOrEditOrPlay;
                FIM.Root_ID = FIMS[index].Root_ID;
                FIM.Transcode_Status = FIMS[index].Transcode_Status;
                FIM.Type = FIMS[index].Type;
                // When the entry has no URL, it is fetched below and stored on FIM only, not on
                // FIMS[index], so coming back to this picture fetches it again.
                FIM.PreViewUrl = FIMS[index].PreViewUrl;
                if (FIM.PreViewUrl == null)
                {
                    // The list holds FIM itself, not a copy. The URL request is made for the file
                    // currently shown.
                    List<File_Info_Model> urlFiles = new List<File_Info_Model>();
                    urlFiles.Add(FIM);
                    ServeRespone urlResponse = ServeCloud.GetDownLoad_Url(urlFiles);
                    if (urlResponse.Status_Code != "200")
                    {
                        // Status 410 or 4104 drops the item from FIMS and runs the loop again. The
                        // next item has shifted into this index, or the index is pulled back to
                        // the new last item. Example: with 3 items at index 2, the list drops to 2
                        // items and index becomes 1. When no item is left, the viewer closes, as
                        // it does after deleting the only picture.
                        if (urlResponse.Status_Code == "410" || urlResponse.Status_Code == "4104")
                        {
                            FIMS.RemoveAt(index);
                            if (FIMS.Count == 0)
                            {
                                this.Dispatcher.Invoke(new Action(() => this.Close()));
                                return;
                            }
                            if (index > FIMS.Count - 1)
                            {
                                index = FIMS.Count - 1;
                            }
                            continue;
                        }
                        valrarex.Serves.ServeCloud.ExceptionMessage(urlResponse, this);
                        return;
                    }
                    // The response entity is a dictionary keyed by file ID, and this file's URL is
                    // read under FIM.File_ID.
                    FIM.PreViewUrl = ((Dictionary<string, object>)urlResponse.Entity)[FIM.File_ID].ToString();
                }

                ServeRespone sr = null;
                Dictionary<string, object> dic = null;

                // For a received share, the details come from the share lookup and only the
                // extension is filled; otherwise the file's own detail call also fills the folder
                // and path.
                if (SM != null && SM.IsForMeShare)
                {
                    sr = ServeCloud.GetShareResourceInfo(SM.Share_Number, FIM.File_ID);
                    // Any other status is handled below, where 410 and 4104 drop the item.
                    if (sr.Status_Code == "200")
                    {
                        dic = (Dictionary<string, object>)sr.Entity;
                        this.IPD.Ext = dic["share_resource_ext"].ToString();
                        this.Dispatcher.Invoke(new Action(() => this.fht.Visibility = Visibility.Collapsed));
                    }
                }
                else
                {
                    sr = MainPageControl.FileDetails(FIM);
                    if (sr.Status_Code == "200")
                    {
                        dic = (Dictionary<string, object>)sr.Entity;
                        IPD.Ext = dic["file_ext"].ToString();
                        // The last segment of the parent path names the folder. Example:
                        // "/Photos/Trips" splits into "", "Photos", "Trips" and gives "Trips"; an
                        // empty path or a trailing slash gives "", which falls back to the disk
                        // type's root name.
                        string[] path = dic["parent_path_name"].ToString().Split('/');
                        string folderName = path[path.Length - 1];
                        if (folderName == "")
                        {
                            this.IPD.ParentFolder = dic["disk_type"].ToString() == "backup" ? "备份文件夹" : "我的云盘";
                        }
                        else
                        {
                            this.IPD.ParentFolder = folderName;
                        }
                        // Prefixes the parent path with the root label for the disk type; e.g.
                        // "/Photos/Trips" on a non-backup disk gives "我的云盘/Photos/Trips".
                        this.IPD.Path = (dic["disk_type"].ToString() == "backup" ? "我的云盘/备份文件夹" : "我的云盘") + dic["parent_path_name"].ToString();
                    }
                }

                // Both branches meet here, and the same drop-and-retry rule as in the URL step
                // applies to the detail response.
                if (sr.Status_Code != "200")
                {
                    if (sr.Status_Code == "410" || sr.Status_Code == "4104")
                    {
                        FIMS.RemoveAt(index);
                        if (FIMS.Count == 0)
                        {
                            this.Dispatcher.Invoke(new Action(() => this.Close()));
                            return;
                        }
                        if (index > FIMS.Count - 1)
                        {
                            index = FIMS.Count - 1;
                        }
                        continue;
                    }
                    valrarex.Serves.ServeCloud.ExceptionMessage(sr, this);
                    return;
                }
                // Size and modification time come from the copied model rather than from the
                // detail response.
                IPD.Size = FIM.File_Size_Display;
                IPD.LastAlterTime = FIM.Last_Alter_Time;
                // The default GET request to the preview URL only checks that the file can be
                // reached; the body is not read and the response is closed. The timeout is in
                // milliseconds: 60 * 1000 = 60 seconds.
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(FIM.PreViewUrl);
                req.Timeout = (60 * 1000);
                try
                {
                    HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                    this.Dispatcher.Invoke(new Action(() => loading.Visibility = Visibility.Collapsed));
                    // GetResponse throws for most error statuses, which land in the catch below,
                    // so this check covers the remaining answers that are not 200.
                    if (res.StatusCode != HttpStatusCode.OK)
                    {
                        this.Dispatcher.Invoke(new Action(() => new MyMessageBox(null, "文件不存在", this).Show()));

                    }
                    res.Close();
                }
                catch (Exception ex)
                {
                    // A timeout is told apart from other failures by the WebException status, which
                    // does not depend on the system language.
                    if ((ex as WebException)?.Status == WebExceptionStatus.Timeout)
                    {
                        this.Dispatcher.Invoke(new Action(() => loading.Visibility = Visibility.Collapsed));
                        this.Dispatcher.Invoke(new Action(() => new MyMessageBox(null, "访问超时！", this).Show()));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() => loading.Visibility = Visibility.Collapsed));
                        this.Dispatcher.Invoke(new Action(() => new MyMessageBox(null, "文件异常！", this).Show()));
                    }

                }
                // A finished pass returns here; only the two continue statements repeat the loop.
                return;
            }

        }
        //加载完毕后开始进行网络请求
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Cancellation support must be on before the step handlers call CancelAsync, which
            // would throw otherwise.
            bgMeet.WorkerSupportsCancellation = true;
            bgMeet.DoWork += BgMeet_DoWork;
            bgMeet.RunWorkerCompleted += BgMeet_RunWorkerCompleted;
            bgMeet.RunWorkerAsync();
        }

        private void BgMeet_DoWork(object sender, DoWorkEventArgs e)
        {
            // CopyValue runs on the worker thread and marshals its own UI changes through the
            // dispatcher.
            CopyValue();
        }

        /// <summary>
        /// A step or a delete made while the worker was busy could not start it, so the picture
        /// now at index is loaded once the previous run has ended.
        /// </summary>
        private void BgMeet_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Example: while picture 2 loads, the user steps to 3, and RunWorkerAsync throws
            // because the worker is busy. When 2 finishes, FIM holds 2's ID, which differs from
            // FIMS[3], so 3 is loaded. After a pass that stops on an error, FIM already holds the
            // current entry's ID, so nothing restarts. The Count check keeps an empty list from
            // being indexed.
            if (FIMS.Count > 0 && FIM.File_ID != FIMS[index].File_ID)
            {
                bgMeet.RunWorkerAsync();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Releases the share panel's hide timer and clears the main page's reference to this
            // viewer.
            hideSharesTimer.Dispose();
            MainWindow.MP.imp = null;
        }
    }
    /// <summary>
    /// Wraps one Geometry as a button's DataContext so its template can bind BtnImgPath; it raises
    /// no change notification, so an icon is fixed once the DataContext is set.
    /// </summary>
    public class BtnImage
    {
        private System.Windows.Media.Geometry btnImgPath;

        public System.Windows.Media.Geometry BtnImgPath
        {
            get { return btnImgPath; }
            set { btnImgPath = value; }
        }

        public BtnImage(System.Windows.Media.Geometry Path)
        {
            BtnImgPath = Path;
        }
    }

    /// <summary>
    /// Holds the details panel's text; each setter raises PropertyChanged with its own property
    /// name, even when the value is unchanged, so the panel refreshes whenever CopyValue sets a
    /// value.
    /// </summary>
    public class ImagePreDetailes : INotifyPropertyChanged
    {
        private string ext;
        public string Ext
        {
            get
            {
                return ext;
            }
            set
            {
                ext = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Ext"));
                }
            }
        }

        private string size;
        public string Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Size"));
                }
            }
        }

        private string parentFolder;
        public string ParentFolder
        {
            get
            {
                return parentFolder;
            }
            set
            {
                parentFolder = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ParentFolder"));
                }
            }
        }

        private string path;
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Path"));
                }
            }
        }

        private string lastAlterTime;
        public string LastAlterTime
        {
            get
            {
                return lastAlterTime;
            }
            set
            {
                lastAlterTime = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("LastAlterTime"));
                }
            }
        }

        /// <summary>
        /// The bindings on DetailsGrid subscribe here once IPD becomes its DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
