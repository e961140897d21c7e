/*
 * Code-behind for the main file-browsing page: it wires the page's lists and check-all boxes to a
 * MainPageVM, turns clicks, keys and menu choices into MainPageVM and ServeCloud calls, and opens
 * previews, players, dialogs and the default browser. Before a server call, most handlers check
 * WindowAPIServe.PingIp and show a message when it fails. A failed call goes to
 * ServeCloud.ExceptionMessage, and a successful change usually ends in PageRefresh, which reloads
 * whatever MainPageVM.FileIDNow names. State shared across handlers includes the static
 * MainPageVM.FileIDNow, DiskType and IsChecks, the page's cut/copy clipboard (Copy_List,
 * MoveOrCopy, CFimID) and the one-shot openDiskOnAllSelected flag. A mouse hook is attached only
 * while files are dragged over the explorer tab, and dropped paths are uploaded on background
 * tasks.
 */
using valrarex.Models;
using valrarex.Serves;
using valrarex.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valrarex.Controls;

namespace valrarex.View
{
    /// <summary>
    /// mainpage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// View model built in the constructor and used as the page's DataContext. Some handlers
        /// reach a view model through MainWindow.MP.MpVM instead of this field.
        /// </summary>
        public MainPageVM MpVM;

        /// <summary>
        /// Created unhooked in the constructor. EXTab_DragEnter hooks it only when the drag carries
        /// file paths, and DragLeave or MH_MouseUpEvent unhooks it again.
        /// </summary>
        private MouseHook MH;
        /// <summary>
        /// Holds the most recently opened image preview window. Each image open replaces the
        /// reference with a new window.
        /// </summary>
        public ImagePreview imp;
        /// <summary>
        /// Holds the most recently opened video player window. Each playable open replaces the
        /// reference.
        /// </summary>
        public VideoPlayer vmp;
        /// <summary>
        /// One-shot switch read by LeftBtnSelected for the "全部" item. ListView_Menu_OpenParent
        /// clears it just before forcing the left list to index 0. The next "全部" selection then
        /// skips OpenDisk, so the folder that was just opened stays shown, and the flag goes back
        /// to true.
        /// </summary>
        public static bool openDiskOnAllSelected = true;
        public MainPage()
        {
            // Must run before any line below, because the named controls only exist after the XAML
            // is loaded.
            InitializeComponent();
            MpVM = new MainPageVM();
            this.DataContext = MpVM;
            // The thumbnail list and the pager are fed the view model's collections directly
            // rather than through bindings. Changes to those collections therefore show up as long
            // as the same collection instances are kept.
            MainExplorer_ListBox.ItemsSource = MpVM.ExplorerList;
            PageNumberList.ItemsSource = MpVM.PageBtnList;
            // Each check-all box gets its own checked-state holder from the view model as its
            // DataContext. CheckBox_Click, ShareCheckAll_Click and RecycleCheckAll_Click read
            // these same holders to push the state down to every item.
            ListViewCheckAll.DataContext = MpVM.isc;
            ShareCheckAll.DataContext = MpVM.shareisc;
            RecycleCheckAll.DataContext = MpVM.recycleisc;
            SpacePre.DataContext = MainWindow.User;
            // The hook is only constructed here; no mouse events are seen until SetHook is called
            // during a file drag.
            MH = new MouseHook();
        }


        /// <summary>
        /// 打开网盘的当前位置
        /// </summary>
        public void OpenDisk(string DiskType)
        {
            // Replays the navigation history entry at the view model's current index. A "Search"
            // entry keeps the query text in FileID; an "Open" entry keeps the folder id in FileID
            // and the display name in the handle's Value.
            List<HandleModel> HandleList = null;
            int handleIndex = 0;
            switch (DiskType)
            {
                // Only "cloud" is matched here. It picks the cloud history list and its current
                // index, so for example CloudHandleCount 2 replays the third recorded entry.
                case "cloud":
                    HandleList = MainWindow.MP.MpVM.CloudHandleList;
                    handleIndex = MainWindow.MP.MpVM.CloudHandleCount;
                    // An index of -1 means there is no history yet. In that case the cloud root
                    // (id "0", named "我的云盘") is opened instead, and the method returns before any
                    // list lookup.
                    if (handleIndex == -1)
                    {
                        // Uses the same true/"Open" arguments as the page's other user-driven
                        // folder opens. The replay below uses false/null instead.
                        ServeRespone rootRes = MpVM.OpenFolder("0", "我的云盘", "false", "all", true, "Open", DiskType);
                        if (rootRes.Status_Code != "200")
                        {
                            valrarex.Serves.ServeCloud.ExceptionMessage(rootRes);
                        }
                        return;
                    }
                    break;
            }
            // Picks the history entry to replay, so the index must be within HandleList.
            HandleModel handle = HandleList[handleIndex];
            switch (handle.Handle.Key.ToString())
            {
                case "Search":
                    // The text box is cleared before the stored query is written into it, so that
                    // the visible search box shows what is being replayed.
                    MainWindow.MP.SearchText.Text = string.Empty;
                    MainWindow.MP.SearchText.Text = handle.FileID;
                    // Passes false as the second argument, whereas PageSearch passes true for a
                    // search typed by the user.
                    ServeRespone searchRes = MainWindow.MP.MpVM.SearchFile(handle.FileID, false);
                    if (searchRes.Status_Code !="200")
                    {
                        valrarex.Serves.ServeCloud.ExceptionMessage(searchRes);
                    }
                    break;
                case "Open":
                    // Reopens the recorded folder with false/null, the same pair PageRefresh uses
                    // when it reloads the current folder.
                    ServeRespone res = MainWindow.MP.MpVM.OpenFolder(handle.FileID, handle.Handle.Value, "false", "all", false, null, DiskType);
                    if (res.Status_Code != "200")
                    {
                        valrarex.Serves.ServeCloud.ExceptionMessage(res);
                    }
                    break;
            }
        }
        /// <summary>
        /// 切换左侧按钮功能
        /// </summary>
        private void LeftBtnSelected(object sender, RoutedEventArgs e)
        {

            // The clicked item's Uid decides the tab. "全部" and any unlisted item use tab 0 (the
            // explorer), the two share items use tab 1, and "回收站" uses tab 2. The search box is
            // emptied first so that a later refresh does not rerun an old query.
            ListBoxItem item = sender as ListBoxItem;
            SearchText.Text = "";
            if (item.Uid == "全部")
            {
                MainPageTab.SelectedIndex = 0;

                // When the ping fails, the tab still switches, but nothing is loaded into it.
                if (WindowAPIServe.PingIp())
                {
                    // Normally the current cloud location is restored from history. When
                    // ListView_Menu_OpenParent has just cleared the flag, the load is skipped once
                    // and the flag is re-armed.
                    if (openDiskOnAllSelected)
                        OpenDisk("cloud");
                    else
                        openDiskOnAllSelected = true;
                }
            }
            else if (item.Uid == "我的分享" || item.Uid == "分享@我")
            {
                // "我的分享" shows the delete and update buttons. "分享@我" shows only its own delete
                // button, because shares received from others offer no update here.
                if (item.Uid == "我的分享")
                {
                    DeleteShare.Visibility = Visibility.Visible;
                    UpDateShare_1.Visibility = Visibility.Visible;
                    DeleteShare_1.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DeleteShare.Visibility = Visibility.Collapsed;
                    UpDateShare_1.Visibility = Visibility.Collapsed;
                    DeleteShare_1.Visibility = Visibility.Visible;
                }
                MainPageTab.SelectedIndex = 1;
                if (WindowAPIServe.PingIp())
                {
                    // The item's MainLeftBtnModel name tells the view model which list to load.
                    // The same call serves both share lists.
                    MainLeftBtnModel lbm = item.DataContext as MainLeftBtnModel;
                    MpVM.LeftBtnSelected(lbm.MainLeftName);
                }
            }
            else if (item.Uid == "回收站")
            {
                MainPageTab.SelectedIndex = 2;
                if (WindowAPIServe.PingIp())
                {
                    MainLeftBtnModel lbm = item.DataContext as MainLeftBtnModel;
                    // The recycle bin list is loaded through the same view-model entry point as
                    // the share and category items.
                    MpVM.LeftBtnSelected(lbm.MainLeftName);
                }
            }
            else
            {
                MainPageTab.SelectedIndex = 0;
                if (WindowAPIServe.PingIp())
                {
                    MainLeftBtnModel lbm = item.DataContext as MainLeftBtnModel;
                    // Category items such as documents or images land on the explorer tab, but
                    // their content comes from the view model rather than from OpenDisk.
                    MpVM.LeftBtnSelected(lbm.MainLeftName);
                }
            }
            // Runs for every item regardless of the ping result. It clears the selections and
            // disables the per-selection buttons and check-all states, so nothing from the
            // previous list stays selected or enabled.
            MainExplorer_ListBox.SelectedIndex = -1;
            MainExplorer_ListView.SelectedIndex = -1;
            MpVM.BtnDown.TopBtnIsE = false;
            MpVM.BtnShare.TopBtnIsE = false;
            MpVM.BtnDelete.TopBtnIsE = false;
            MpVM.shareisc.IsChecked = false;
            MpVM.recycleisc.IsChecked = false;
            TopBtnRrestore.IsEnabled = false;
            TopBtnDeleteRecycle.IsEnabled = false;
            // Upload is offered only under "全部", where the explorer shows a real folder. Shares,
            // recycle bin and categories turn it off.
            if (item.Uid == "全部")
            {
                MpVM.BtnUp.TopBtnIsE = true;
            }
            else
            {
                MpVM.BtnUp.TopBtnIsE = false;
            }

        }
        /// <summary>
        /// 开关上传菜单
        /// </summary>
        private void TopBtnUp_Load_Click(object sender, RoutedEventArgs e)
        {
            // The upload menu is anchored below its button every time. It is opened and closed by
            // clicking the button rather than by right-clicking.
            UpLoadMenus.PlacementTarget = TopBtnUp_Load;
            UpLoadMenus.Placement = PlacementMode.Bottom;
            if (UpLoadMenus.IsOpen)
            {
                UpLoadMenus.IsOpen = false;
            }
            else
            {
                UpLoadMenus.IsOpen = true;
            }
        }

        /// <summary>
        /// Removes the button's own ContextMenu, so right-clicking the button opens nothing.
        /// UpLoadMenus is shown only by the click handler above.
        /// </summary>
        private void TopBtnUp_Load_Initialized(object sender, EventArgs e)
        {
            this.TopBtnUp_Load.ContextMenu = null;
        }


        /// <summary>
        /// 下载选中文件
        /// </summary>
        private void TopBtnDown_Load_Click(object sender, RoutedEventArgs e)
        {
            // Gathers checked items rather than the selection, so the choice works in both the
            // thumbnail and list views. ListBoxItem_Selected keeps the checks in step with
            // thumbnail selection.
            List<File_Info_Model> FIML = new List<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            // With nothing checked, no dialog is shown and nothing happens.
            if (FIML.Count > 0)
            {
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                // Uses the WinForms folder picker. Cancelling leaves before any network check.
                var res = folderDialog.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    // The connection is tested only after a folder is picked, so an offline user
                    // still sees the picker first.
                    if (!WindowAPIServe.PingIp())
                    {
                        MessageBox.Show("网络链接出错");
                        return;
                    }
                    string SelectedPath = folderDialog.SelectedPath;
                    // Hands the checked items, the target folder and the current disk type to the
                    // download controller.
                    MainPageControl.DownLoad(FIML, SelectedPath, MainPageVM.DiskType);
                }
            }
        }

        /// <summary>
        /// 开关分享菜单
        /// </summary>
        private void TopBtnShare_Click(object sender, RoutedEventArgs e)
        {
            // The share menu is opened below its button and toggled by repeated clicks, the same
            // way as the upload menu.
            ShareMenus.PlacementTarget = TopBtnShare;
            ShareMenus.Placement = PlacementMode.Bottom;
            if (ShareMenus.IsOpen)
            {
                ShareMenus.IsOpen = false;
            }
            else
            {
                ShareMenus.IsOpen = true;
            }
        }

        private void TopBtnShare_Initialized(object sender, EventArgs e)
        {
            // Drops the share button's ContextMenu so that only the left-click toggle shows
            // ShareMenus.
            this.TopBtnShare.ContextMenu = null;
        }


        /// <summary>
        /// 删除按钮
        /// </summary>
        private void TopBtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the context-menu delete path, including its confirmation prompt and its ping
            // check.
            ListView_Menu_Recycle(sender, e);
        }
        /// <summary>
        /// 创建文件夹按钮
        /// </summary>
        private void TopBtnCreateFolder_Click(object sender, RoutedEventArgs e)
        {
            // Rename_Windows doubles as a name prompt. An empty New_Name after the dialog closes
            // means no folder is created.
            Rename_Windows renameWindow = new Rename_Windows("新建文件夹", "", "新建文件夹");
            renameWindow.ShowDialog();
            if (renameWindow.New_Name != "")
            {
                if (!WindowAPIServe.PingIp())
                {
                    MessageBox.Show("网络链接出错");
                    return;
                }
                // Creates one folder with the typed name inside the folder the page currently
                // shows, on the current disk.
                ServeRespone res = ServeCloud.Creat_Folder(MainPageVM.FileIDNow, new List<string> { renameWindow.New_Name }, MainPageVM.DiskType);
                if (res.Status_Code != "200")
                {
                    // For "401" and codes "4011" to "4015", only the message is shown. Any other
                    // failure clears the navigation history with ClearHandle, shows the message
                    // and reloads the page. Several handlers below repeat this split.
                    if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                    {
                        ServeCloud.ExceptionMessage(res);
                    }
                    else
                    {
                        MpVM.ClearHandle();
                        ServeCloud.ExceptionMessage(res);
                        PageRefresh(MainPageVM.DiskType);
                    }
                }
                else
                {
                    PageRefresh(MainPageVM.DiskType);
                }
            }
        }
        /// <summary>
        /// 开关更多菜单
        /// </summary>
        private void TopBtnMore_Click(object sender, RoutedEventArgs e)
        {
            // The menu is opened first, and then each entry is enabled or disabled for the current
            // clipboard and checked items.
            MoreMenus.PlacementTarget = TopBtnMore;
            MoreMenus.Placement = PlacementMode.Bottom;
            MoreMenus.IsOpen = true;
            // Paste needs a non-empty clipboard and a real folder as the last breadcrumb. When the
            // last breadcrumb is search results ("…”搜索结果") or one of the five category views,
            // paste stays off.
            if (Copy_List.Count > 0)
            {
                // Reads the last breadcrumb, so AddressList must hold at least one entry when the
                // clipboard is non-empty.
                string lastCrumbName = MpVM.AddressList[MpVM.AddressList.Count - 1].AddressBtnName;
                if (lastCrumbName.EndsWith("”搜索结果") || lastCrumbName == "文档" || lastCrumbName == "音乐" || lastCrumbName == "图片" || lastCrumbName == "视频" || lastCrumbName == "其他")
                {
                    粘贴到当前.IsEnabled = false;
                }
                else
                {
                   
                    // Cutting and pasting back into the same folder is blocked. For example, after
                    // a cut in folder X, CFimID is X, so paste is off while X is shown; after a
                    // copy in X, paste stays on.
                    if (MoveOrCopy == "move" && CFimID == MainPageVM.FileIDNow)
                    {
                        粘贴到当前.IsEnabled = false;
                    }
                    else
                    {
                        粘贴到当前.IsEnabled = true;
                    }
                }
            }
            else
            {
                粘贴到当前.IsEnabled = false;
            }

            // If any checked item is locked or has the id "B_0", cut, copy, open and rename are
            // all turned off. The method then returns, leaving the paste state set above as it is.
            foreach (var fim in MainPageVM.IsChecks)
            {
                if (fim.IsLock || fim.File_ID=="B_0")
                {
                    文件剪切.IsEnabled = false;
                    文件复制.IsEnabled = false;
                    MoreOpen.IsEnabled = false;
                    MoreRename.IsEnabled = false;
                    return;
                }
            }
            // With several items checked, cut and copy work, but open and rename, which need a
            // single target, are off.
            if (MainPageVM.IsChecks.Count > 1)
            {
                文件剪切.IsEnabled = true;
                文件复制.IsEnabled = true;
                MoreOpen.IsEnabled = false;
                MoreRename.IsEnabled = false;
            }
            else if (MainPageVM.IsChecks.Count == 1)
            {
                MoreOpen.IsEnabled = false;
                // A single folder can always be opened. A single file can be opened only when its
                // ReadOrEditOrPlay list contains "read" or "play".
                if (MainPageVM.IsChecks[0].Type == "folder")
                {
                    MoreOpen.IsEnabled = true;
                }
                else
                {
                    foreach (var s in MainPageVM.IsChecks[0].ReadOrEditOrPlay)
                    {
                        if (s == "read" || s == "play")
                        {
                            MoreOpen.IsEnabled = true;
                            break;
                        }
                    }
                }
                // Rename, cut and copy are allowed for exactly one unlocked item, whatever its
                // type.
                MoreRename.IsEnabled = true;
                文件剪切.IsEnabled = true;
                文件复制.IsEnabled = true;
            }
            else
            {
                // With nothing checked, every per-item entry is off.
                文件剪切.IsEnabled = false;
                文件复制.IsEnabled = false;
                MoreOpen.IsEnabled = false;
                MoreRename.IsEnabled = false;
            }
        }

        private void TopBtnMore_Initialized(object sender, EventArgs e)
        {
            this.TopBtnMore.ContextMenu = null;
        }

        /// <summary>
        /// 批量操作按钮：打开
        /// </summary>
        private void BtnMenu_OpenClick(object sender, RoutedEventArgs e)
        {
            // The network is checked before the target is chosen, so an offline click does nothing
            // else.
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            File_Info_Model fim = null;
            // The thumbnail view opens its selected item. The list view opens the first checked
            // item in ExplorerList order.
            if (MainExplorer_ListBox.Visibility == Visibility.Visible)
            {
                fim = MainExplorer_ListBox.SelectedItem as File_Info_Model;
            }
            else
            {
                foreach (File_Info_Model item in MpVM.ExplorerList)
                {
                    if (item.IsChecked)
                    {
                        fim = item;
                        break;
                    }
                }
            }
            // When no target is found, the click does nothing.
            if (fim != null)
            {
                if (fim.Type == "folder")
                {
                    // A folder is opened in place, with the page's current disk type.
                    ServeRespone res = MpVM.OpenFolder(fim.File_ID, fim.File_Name, "false", "all", true, "Open", MainPageVM.DiskType);
                    if (res.Status_Code != "200")
                    {
                        valrarex.Serves.ServeCloud.ExceptionMessage(res);
                    }
                }
                else
                {
                    // Any exception from the preview lookup or from launching a viewer ends in the
                    // "目标文件不存在！" message.
                    try
                    {
                        // The preview model reports both whether the type can be previewed
                        // (IsPreView) and the server status for this file.
                        PreViewModel pvm = valrarex.Serves.ServeCloud.Get_PreView_Uril(fim);
                        if (pvm.IsPreView)
                        {
                            if (pvm.Status_code == "200")
                            {
                                if (fim.Type == "image")
                                {
                                    // The image viewer is given only the images in the current
                                    // list, and the start index is found in that filtered list.
                                    // For example, with [a.doc, b.png, c.jpg], opening c.jpg
                                    // passes [b.png, c.jpg] and c.jpg's position in it.
                                    List<File_Info_Model> sourceList = new List<File_Info_Model>();
                                    foreach (var item in MainWindow.MP.MpVM.ExplorerList)
                                    {
                                        if (item.Type == "image")
                                        {
                                            sourceList.Add(item);
                                        }
                                    }
                                    imp = new ImagePreview(sourceList, fim.ThisIndex(sourceList));
                                    imp.Show();
                                }
                                else if (fim.Type == "video" || fim.Type == "music")
                                {
                                    // Only these three extension values, compared
                                    // case-insensitively, go through the transcoding states. Every
                                    // other video or music file plays directly.
                                    if (fim.File_Ext.Equals("3gptest", StringComparison.OrdinalIgnoreCase) || fim.File_Ext.Equals("avitest", StringComparison.OrdinalIgnoreCase) || fim.File_Ext.Equals("movtest", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // "wait" offers to transcode; "progess" and "fail" only
                                        // inform. "success", "none" and "notran" play the preview
                                        // URL. Any other status does nothing.
                                        switch (fim.Transcode_Status)
                                        {
                                            case "wait":
                                                if (MessageBox.Show("当前格式不支持播放，是否转码[101]", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                                {
                                                    // Only sends the transcode request. The model's
                                                    // status is left as is, unlike the context-menu
                                                    // transcode, which sets it to "progess".
                                                    ServeRespone tran = valrarex.Serves.ServeCloud.VideoTranstate(fim.File_ID);
                                                    if (tran.Status_Code != "200")
                                                    {
                                                        valrarex.Serves.ServeCloud.ExceptionMessage(tran);
                                                    }
                                                }
                                                break;
                                            case "progess":
                                                MessageBox.Show("视频正在转码，请稍等");
                                                break;
                                            case "success":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "fail":
                                                MessageBox.Show("转码失败，无法播放");
                                                break;
                                            case "none":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "notran":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        vmp = new VideoPlayer(pvm.Url);
                                        vmp.Show();
                                    }
                                }
                                else if (fim.Type == "document" || fim.Type == "other")
                                {
                                    // Documents and other files are handed to the shell by their
                                    // preview URL. A failure to launch is caught by the outer
                                    // handler and reported as a missing file.
                                    Process.Start(pvm.Url);
                                }
                            }
                            else
                            {
                                // The preview status and message are copied into a ServeRespone,
                                // so the common error display can be reused.
                                ServeRespone response = new ServeRespone();
                                response.Status_Code = pvm.Status_code;
                                response.Message = pvm.Message;
                                valrarex.Serves.ServeCloud.ExceptionMessage(response);
                            }
                        }
                        else
                        {
                            // Files that cannot be previewed can be downloaded to a chosen folder
                            // and opened from there.
                            if (MessageBox.Show("暂不支持此类文件，是否下载后查看？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                LoadOpen(fim);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("目标文件不存在！");
                    }
                }
            }
        }
        /// <summary>
        /// 批量操作按钮：下载后打开
        /// </summary>
        public static void LoadOpen(File_Info_Model fim)
        {
            // Static, so that it can run without a page instance. The folder picker comes before
            // the ping check, as in the download buttons.
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            var res = folderDialog.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                if (!WindowAPIServe.PingIp())
                {
                    MessageBox.Show("网络链接出错");
                    return;
                }
                string SelectedPath = folderDialog.SelectedPath;
                List<File_Info_Model> FIML = new List<File_Info_Model>();
                // Sets IsDownOpen on the model before it is queued. This is the only place in this
                // page that sets it.
                fim.IsDownOpen = true;
                FIML.Add(fim);
                // Queues a one-item download with the page's current disk type.
                MainPageControl.DownLoad(FIML, SelectedPath, MainPageVM.DiskType);
            }
        }
        /// <summary>
        /// 批量操作按钮：重命名
        /// </summary>
        private void BtnMenu_RenameClick(object sender, RoutedEventArgs e)
        {
            // The checked item, in both views: a thumbnail's selection checks it too, and checks
            // made in the list view stay when switching to thumbnails.
            File_Info_Model fim = null;
            foreach (File_Info_Model item in MpVM.ExplorerList)
            {
                if (item.IsChecked)
                {
                    fim = item;
                    break;
                }
            }
            // Hands the first checked item to the shared rename flow used by the context menu.
            renameMP(fim);
        }
        /// <summary>
        /// 批量操作按钮：移动到
        /// </summary>
        private void BtnMenu_MoveClick(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 批量操作按钮：复制到
        /// </summary>
        private void BtnMenu_CopyClick(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 文件列表取消上个选项
        /// </summary>
        private void MainExplorer_ListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing on the thumbnail list clears its selection. Through ListBoxItem_Selected,
            // this also clears the checks that thumbnail selection had set.
            MainExplorer_ListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// 缩略图中选中或取消选中一项时同步勾选
        /// </summary>
        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            // Each thumbnail container reports its own selection change here.
            ListBoxItem lbi = sender as ListBoxItem;
            // 列表重新加载时，移除的项不再带有 File_Info_Model
            if (lbi.DataContext is File_Info_Model fim)
            {
                // Copies the container's selection state into the model's check, so handlers that
                // read IsChecked or IsChecks see thumbnail selection too.
                fim.IsChecked = lbi.IsSelected;
            }
        }
        /// <summary>
        /// 搜索按钮
        /// </summary>
        private void MainAddressBtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The search button and the Enter key share PageSearch. Only a non-"200" result is
            // reported.
            ServeRespone res = PageSearch();
            if (res.Status_Code !="200")
            {
                valrarex.Serves.ServeCloud.ExceptionMessage(res);
            }
        }
        /// <summary>
        /// 搜索功能
        /// </summary>
        ServeRespone PageSearch()
        {
            // When offline, it returns a made-up "500" response instead of searching. Callers,
            // including PageRefresh, then show the message through their usual error path.
            ServeRespone res = null;
            if (!WindowAPIServe.PingIp())
            {
                res = new ServeRespone();
                res.Status_Code = "500";
                res.Message = "网络链接出错";
                return res;
            }
            // Focus is moved to the search box whether or not there is text to search.
            SearchText.Focus();
            if (SearchText.Text != "")
            {
                // A non-empty query is searched with true as the second argument, unlike the
                // history replay in OpenDisk.
                res = MpVM.SearchFile(SearchText.Text, true);
            }
            else
            {
                // An empty query shows a hint popup under the main page's search box instead of
                // calling the server.
                SeachTool.PlacementTarget = MainWindow.MP.SearchText;
                SeachTool.Placement = PlacementMode.Bottom;
                SeachTool.IsOpen = true;
                SeachTB.Text = "请输入搜索内容";
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so the popup is
                // closed through the UI dispatcher. The timer repeats by default, so Stop is
                // needed to end it after the first 5-second tick. Exceptions from the dispatcher
                // call are swallowed.
                System.Timers.Timer tim = new System.Timers.Timer(5000);
                tim.Elapsed += new System.Timers.ElapsedEventHandler((a, c) =>
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => SeachTool.IsOpen = false));
                    }
                    catch (Exception) { }
                    tim.Stop();
                });
                tim.Start();
                // An empty query counts as success, so no error dialog follows the hint.
                res = new ServeRespone();
                res.Status_Code = "200";
            }
            return res;
        }
        /// <summary>
        /// 回车查找
        /// </summary>
        private void SearchText_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search; every other key passes through unhandled.
            if (e.Key == Key.Return)
            {
                ServeRespone res = PageSearch();
                if (res.Status_Code != "200")
                {
                    valrarex.Serves.ServeCloud.ExceptionMessage(res);
                }
            }
        }

        /// <summary>
        /// 小方格式显示
        /// </summary>
        private void MainAddressBtnBox_Click(object sender, RoutedEventArgs e)
        {
            // EXTab index 0 holds the thumbnail view and index 1 the list view. The list box
            // selection is cleared on each switch, so that no stale thumbnail selection drives the
            // menus.
            EXTab.SelectedIndex = 0;
            MainExplorer_ListBox.Visibility = Visibility.Visible;
            MainExplorer_ListView.Visibility = Visibility.Collapsed;
            MainExplorer_ListBox.SelectedIndex = -1;
        }
        /// <summary>
        /// 列表式显示
        /// </summary>
        private void MainAddressBtnList_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the list view. Checks made as thumbnails stay on the models and so
            // remain visible in the list.
            EXTab.SelectedIndex = 1;
            MainExplorer_ListBox.Visibility = Visibility.Collapsed;
            MainExplorer_ListView.Visibility = Visibility.Visible;
            MainExplorer_ListBox.SelectedIndex = -1;
        }
        /// <summary>
        /// 全选
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Copies the header box's state, held in the view model, into every item in the
            // current explorer list.
            foreach (File_Info_Model item in MpVM.ExplorerList)
            {
                item.IsChecked = MpVM.isc.IsChecked;
            }
        }

        /// <summary>
        /// Unchecking any single row clears the header check-all. Checking a row never sets it,
        /// even when every row ends up checked.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (!cb.IsChecked.Value)
            {
                MpVM.isc.IsChecked = false;
            }
        }

        /// <summary>
        /// 双击打开
        /// </summary>
        private void ListView_ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click goes through the same preview flow as BtnMenu_OpenClick. It differs in
            // three ways: it checks for a lock first, it uses the list view's selected item rather
            // than the first checked one, and it catches a failed browser launch separately.
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            File_Info_Model FIM = null;
            if (MainExplorer_ListBox.Visibility == Visibility.Visible)
            {
                FIM = MainExplorer_ListBox.SelectedItem as File_Info_Model;
            }
            else
            {
                // In the list view, a double-click with no selected row leaves at once.
                if (MainExplorer_ListView.SelectedItem != null)
                {
                    FIM = MainExplorer_ListView.SelectedItem as File_Info_Model;
                }
                else
                {
                    return;
                }
            }

            if (FIM != null)
            {
                // A locked item never opens. Its Lock_Reason is shown in a MyMessageBox through
                // the dispatcher, and any exception from that is ignored.
                if (FIM.IsLock)
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            new MyMessageBox(null, FIM.Lock_Reason).Show();
                        }));
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (FIM.Type == "folder")
                {
                    // Folders open in place with the page's disk type and are recorded in history
                    // with true/"Open".
                    ServeRespone res = MpVM.OpenFolder(FIM.File_ID, FIM.File_Name, "false", "all", true, "Open", MainPageVM.DiskType);
                    if (res.Status_Code != "200")
                    {
                        valrarex.Serves.ServeCloud.ExceptionMessage(res);
                    }
                }
                else
                {
                    try
                    {
                        PreViewModel pvm = valrarex.Serves.ServeCloud.Get_PreView_Uril(FIM);
                        if (pvm.IsPreView)
                        {
                            if (pvm.Status_code == "200")
                            {
                                // The viewer is given only the images, and the index is found in
                                // that filtered list, as in the other open paths.
                                if (FIM.Type == "image")
                                {
                                    List<File_Info_Model> sourceList = new List<File_Info_Model>();
                                    foreach (var item in MainWindow.MP.MpVM.ExplorerList)
                                    {
                                        if (item.Type == "image")
                                        {
                                            sourceList.Add(item);
                                        }
                                    }
                                    imp = new ImagePreview(sourceList, FIM.ThisIndex(sourceList));
                                    imp.Show();
                                }
                                else if (FIM.Type == "video" || FIM.Type == "music")
                                {
                                    // Only the three listed extension values depend on
                                    // Transcode_Status. The outcomes match BtnMenu_OpenClick apart
                                    // from the number shown in the prompt.
                                    if (FIM.File_Ext.Equals("3gptest", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("avitest", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("movtest", StringComparison.OrdinalIgnoreCase))
                                    {
                                        switch (FIM.Transcode_Status)
                                        {
                                            case "wait":
                                                if (MessageBox.Show("当前格式不支持播放，是否转码[102]", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                                {
                                                    ServeRespone tran = valrarex.Serves.ServeCloud.VideoTranstate(FIM.File_ID);
                                                    if (tran.Status_Code != "200")
                                                    {
                                                        valrarex.Serves.ServeCloud.ExceptionMessage(tran);
                                                    }
                                                }
                                                break;
                                            case "progess":
                                                MessageBox.Show("视频正在转码，请稍等");
                                                break;
                                            case "success":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "fail":
                                                MessageBox.Show("转码失败，无法播放");
                                                break;
                                            case "none":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "notran":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        vmp = new VideoPlayer(pvm.Url);
                                        vmp.Show();
                                    }
                                }
                                else if (FIM.Type == "document" || FIM.Type == "other")
                                {
                                    // A launch failure here is reported as a missing default
                                    // browser, instead of reaching the outer "目标文件不存在！" handler.
                                    try
                                    {
                                        Process.Start(pvm.Url);
                                    }
                                    catch (Exception)
                                    {
                                        MessageBox.Show("未找到默认浏览器。推荐使用Firefox、Chrome浏览器，并设置为默认浏览器");
                                    }
                                }
                            }
                            else
                            {
                                ServeRespone response = new ServeRespone();
                                response.Status_Code = pvm.Status_code;
                                response.Message = pvm.Message;
                                valrarex.Serves.ServeCloud.ExceptionMessage(response);
                            }
                        }
                        else
                        {
                            // For types that cannot be previewed, the user can choose to download
                            // and then open the file through LoadOpen.
                            if (MessageBox.Show("暂不支持此类文件，是否下载后查看？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                LoadOpen(FIM);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("目标文件不存在！");
                    }
                }
            }
        }

        /// <summary>
        /// 右键菜单初始化
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // 右键的项未勾选时，只勾选这一项
            File_Info_Model target = ((sender as ContextMenu).PlacementTarget as FrameworkElement)?.DataContext as File_Info_Model;
            // For example, with a and b checked, right-clicking c leaves only c checked, while
            // right-clicking b keeps both a and b.
            if (target != null && !target.IsChecked)
            {
                foreach (File_Info_Model item in MpVM.ExplorerList)
                {
                    item.IsChecked = item == target;
                }
            }
            // MainPageVM.IsChecks is read after the re-checking above. The first item that is
            // either "B_0" or locked decides the whole menu, and the method returns.
            foreach (File_Info_Model item in MainPageVM.IsChecks)
            {
                // For a "B_0" item, every entry is disabled except "打开". Visibility is left
                // untouched, so entries hidden by an earlier opening stay hidden.
                if (item.File_ID=="B_0")
                {
                    ContextMenu menu = sender as ContextMenu;
                    foreach (MenuItem menuItem in menu.Items)
                    {
                        menuItem.IsEnabled = false;
                        if (menuItem.Name == "打开")
                        {
                            menuItem.IsEnabled = true;
                        }
                    }
                    return;
                }
                // For a locked item, only "删除" stays usable and "历史版本" is hidden. "打开所在文件夹" is
                // shown but disabled in search and category views, and hidden elsewhere. Every
                // remaining entry is shown but disabled.
                if (item.IsLock)
                {
                    ContextMenu menu = sender as ContextMenu;
                    foreach (MenuItem menuItem in menu.Items)
                    {
                        if (menuItem.Name == "删除")
                        {
                            menuItem.Visibility = Visibility.Visible;
                            menuItem.IsEnabled = true;
                        }
                        else if (menuItem.Name == "历史版本")
                        {
                            menuItem.Visibility = Visibility.Collapsed;
                            menuItem.IsEnabled = false;
                        }
                        else if (menuItem.Name == "打开所在文件夹")
                        {
                            // These FileIDNow values mark the search and category views, where
                            // items come from many folders rather than one.
                            if (MainPageVM.FileIDNow == "search" || MainPageVM.FileIDNow == "document" || MainPageVM.FileIDNow == "image" || MainPageVM.FileIDNow == "music" || MainPageVM.FileIDNow == "video" || MainPageVM.FileIDNow == "other")
                            {
                                menuItem.Visibility = Visibility.Visible;
                                menuItem.IsEnabled = false;
                            }
                            else
                            {
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            menuItem.Visibility = Visibility.Visible;
                            menuItem.IsEnabled = false;
                        }
                    }
                    return;
                }
            }

            ContextMenu cm = sender as ContextMenu;
            // With several items checked, only download, cut, copy, delete and share are shown and
            // enabled. "转码" and every other entry are hidden.
            if (MainPageVM.IsChecks.Count > 1)
            {
                foreach (MenuItem item in cm.Items)
                {
                    if (item.Name == "下载")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "剪切")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "复制")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "删除")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "分享")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "转码")
                    {
                        item.Visibility = Visibility.Collapsed;
                        item.IsEnabled = true;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else if (MainPageVM.IsChecks.Count == 1)
            {
                // The single-item case sets each entry by name. Entries not named here keep their
                // state from the previous opening, and with nothing checked at all, no branch runs
                // and the whole menu keeps its previous state.
                foreach (MenuItem item in cm.Items)
                {
                    if (item.Name == "打开")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = false;
                        // Open follows the same rule as the More menu: folders always, files only
                        // when ReadOrEditOrPlay lists "read" or "play".
                        if (MainPageVM.IsChecks[0].Type == "folder")
                        {
                            item.IsEnabled = true;
                        }
                        else
                        {
                            item.IsEnabled = false;
                            foreach (var s in MainPageVM.IsChecks[0].ReadOrEditOrPlay)
                            {
                                if (s == "read" || s == "play")
                                {
                                    item.IsEnabled = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (item.Name == "下载")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "编辑")
                    {
                        // Edit stays disabled for folders and for files whose ReadOrEditOrPlay
                        // lacks "edit".
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = false;
                        if (MainPageVM.IsChecks[0].Type == "folder")
                        {
                            item.IsEnabled = false;
                        }
                        else
                        {
                            item.IsEnabled = false;
                            foreach (var s in MainPageVM.IsChecks[0].ReadOrEditOrPlay)
                            {
                                if (s == "edit")
                                {
                                    item.IsEnabled = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (item.Name == "剪切")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "复制")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;

                    }
                    else if (item.Name == "删除")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "重命名")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "分享")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "历史版本")
                    {
                        // The history entry appears only when the item's is_History flag is set.
                        if (MainPageVM.IsChecks[0].is_History)
                        {
                            item.Visibility = Visibility.Visible;
                            item.IsEnabled = true;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (item.Name == "详情")
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsEnabled = true;
                    }
                    else if (item.Name == "打开所在文件夹")
                    {
                        // "打开所在文件夹" is offered only in the search and category views.
                        if (MainPageVM.FileIDNow == "search" || MainPageVM.FileIDNow == "document" || MainPageVM.FileIDNow == "image" || MainPageVM.FileIDNow == "music" || MainPageVM.FileIDNow == "video" || MainPageVM.FileIDNow == "other")
                        {
                            item.Visibility = Visibility.Visible;
                            item.IsEnabled = true;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (item.Name == "转码")
                    {
                        // Transcoding is always visible for one item, but enabled only while the
                        // item's status is "wait".
                        item.Visibility = Visibility.Visible;
                        if (MainPageVM.IsChecks[0].Transcode_Status == "wait")
                            item.IsEnabled = true;
                        else
                            item.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// 右键菜单：打开
        /// </summary>
        private void ListView_Menu_Open(object sender, RoutedEventArgs e)
        {
            // Targets the selected item of whichever view is visible, not the first checked item.
            // The outer try turns a missing selection or an empty IsChecks into the "目标文件不存在！"
            // message.
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            try
            {
                File_Info_Model fim = null;
                if (MainExplorer_ListBox.Visibility == Visibility.Visible)
                {
                    fim = MainExplorer_ListBox.SelectedItem as File_Info_Model;
                }
                else
                {
                    fim = MainExplorer_ListView.SelectedItem as File_Info_Model;
                }
                File_Info_Model fims = MainPageVM.IsChecks[0];
                if (fim.Type == "folder")
                {
                    // Opens with the item's own Disk_Type rather than the page's. In search and
                    // category views, these two can differ.
                    ServeRespone res = MpVM.OpenFolder(fim.File_ID, fim.File_Name, "false", "all", true, "Open", fim.Disk_Type);
                    if (res.Status_Code != "200")
                    {
                        valrarex.Serves.ServeCloud.ExceptionMessage(res);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        PreViewModel pvm = valrarex.Serves.ServeCloud.Get_PreView_Uril(fim);
                        // From here on, the steps match BtnMenu_OpenClick: image set, transcoding
                        // states, shell launch, or an offer to download.
                        if (pvm.IsPreView)
                        {
                            if (pvm.Status_code == "200")
                            {
                                if (fim.Type == "image")
                                {
                                    List<File_Info_Model> sourceList = new List<File_Info_Model>();
                                    foreach (var item in MainWindow.MP.MpVM.ExplorerList)
                                    {
                                        if (item.Type == "image")
                                        {
                                            sourceList.Add(item);
                                        }
                                    }
                                    imp = new ImagePreview(sourceList, fim.ThisIndex(sourceList));
                                    imp.Show();
                                }
                                else if (fim.Type == "video" || fim.Type == "music")
                                {
                                    if (fim.File_Ext.Equals("3gptest", StringComparison.OrdinalIgnoreCase) || fim.File_Ext.Equals("avitest", StringComparison.OrdinalIgnoreCase) || fim.File_Ext.Equals("movtest", StringComparison.OrdinalIgnoreCase))
                                    {
                                        switch (fim.Transcode_Status)
                                        {
                                            case "wait":
                                                if (MessageBox.Show("当前格式不支持播放，是否转码[103]", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                                {
                                                    ServeRespone tran = valrarex.Serves.ServeCloud.VideoTranstate(fim.File_ID);
                                                    if (tran.Status_Code != "200")
                                                    {
                                                        valrarex.Serves.ServeCloud.ExceptionMessage(tran);
                                                    }
                                                }
                                                break;
                                            case "progess":
                                                MessageBox.Show("视频正在转码，请稍等");
                                                break;
                                            case "success":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "fail":
                                                MessageBox.Show("转码失败，无法播放");
                                                break;
                                            case "none":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "notran":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        vmp = new VideoPlayer(pvm.Url);
                                        vmp.Show();
                                    }
                                }
                                else if (fim.Type == "document" || fim.Type == "other")
                                {
                                    Process.Start(pvm.Url);
                                }
                            }
                            else
                            {
                                ServeRespone response = new ServeRespone();
                                response.Status_Code = pvm.Status_code;
                                response.Message = pvm.Message;
                                valrarex.Serves.ServeCloud.ExceptionMessage(response);
                            }
                        }
                        else
                        {
                            if (MessageBox.Show("暂不支持此类文件，是否下载后查看？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                LoadOpen(fim);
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
        /// 右键菜单：下载
        /// </summary>
        private void ListView_Menu_DownLoad(object sender, RoutedEventArgs e)
        {
            // Identical to the top download button: checked items, folder picker, ping check, then
            // MainPageControl.DownLoad.
            List<File_Info_Model> FIML = new List<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            if (FIML.Count > 0)
            {
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                var res = folderDialog.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    if (!WindowAPIServe.PingIp())
                    {
                        MessageBox.Show("网络链接出错");
                        return;
                    }
                    string SelectedPath = folderDialog.SelectedPath;
                    MainPageControl.DownLoad(FIML, SelectedPath, MainPageVM.DiskType);
                }
            }
        }

        /// <summary>
        /// Page-level clipboard for cut and copy. It survives navigation until a paste runs, and
        /// ListView_Menu_Paste sends its contents to the server.
        /// </summary>
        public ObservableCollection<File_Info_Model> Copy_List = new ObservableCollection<File_Info_Model>();
        /// <summary>
        /// Either "move" or "copy". It is passed unchanged as the operation name to
        /// ServeCloud.Operation, and the paste rules test it for "move".
        /// </summary>
        public string MoveOrCopy = "";
        /// <summary>
        /// The folder id shown when the clipboard was last filled. The paste rules compare it with
        /// the current folder to block a move back into the same folder.
        /// </summary>
        public string CFimID = null;

        /// <summary>
        /// Replaces the clipboard contents and records the current folder. It does not set
        /// MoveOrCopy; each caller does that afterwards.
        /// </summary>
        public void SetCopyFile(List<File_Info_Model> FIMS)
        {
            this.Copy_List.Clear();
            CFimID = MainPageVM.FileIDNow;
            foreach (var fim in FIMS)
            {
                this.Copy_List.Add(fim);
            }
        }


        /// <summary>
        /// 右键菜单：移动到
        /// </summary>
        private void ListView_Menu_Move(object sender, RoutedEventArgs e)
        {
            List<File_Info_Model> FIML = new List<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            // Sets "move" even when nothing is checked, which leaves the clipboard empty.
            this.SetCopyFile(FIML);
            MoveOrCopy = "move";
        }
        /// <summary>
        /// 右键菜单：复制到
        /// </summary>
        private void ListView_Menu_Copy(object sender, RoutedEventArgs e)
        {
            List<File_Info_Model> FIML = new List<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            this.SetCopyFile(FIML);
            MoveOrCopy = "copy";
        }

        /// <summary>
        /// 右键菜单：粘贴
        /// </summary>
        private void ListView_Menu_Paste(object sender, RoutedEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }

            // Moves or copies the clipboard items into the folder the page currently shows, on the
            // current disk.
            ServeRespone s = valrarex.Serves.ServeCloud.Operation(MoveOrCopy, MainPageVM.FileIDNow, MainPageVM.DiskType, Copy_List);

            // The clipboard is emptied whatever the result, so each cut or copy can be pasted only
            // once.
            Copy_List.Clear();
            if (s.Status_Code == "200")
            {
                PageRefresh(MainPageVM.DiskType);
            }
            else
            {
                // Failures follow the common split: "401" and "4011" to "4015" only show the
                // message; other failures clear history, show it and reload.
                if (s.Status_Code == "401" || s.Status_Code == "4011" || s.Status_Code == "4012" || s.Status_Code == "4013" || s.Status_Code == "4014" || s.Status_Code == "4015")
                {
                    ServeCloud.ExceptionMessage(s);
                }
                else
                {
                    MpVM.ClearHandle();
                    ServeCloud.ExceptionMessage(s);
                    PageRefresh(MainPageVM.DiskType);
                }
            }
        }
        /// <summary>
        /// 右键菜单：编辑
        /// </summary>
        private void ListView_Menu_Edit(object sender, RoutedEventArgs e)
        {
            // The whole handler, including the ping check, runs inside a try. Any exception, such
            // as a missing selection or a missing "edit_path", shows "目标文件不存在！".
            try
            {
                if (!WindowAPIServe.PingIp())
                {
                    MessageBox.Show("网络链接出错");
                    return;
                }
                File_Info_Model fim = null;
                if (MainExplorer_ListBox.Visibility == Visibility.Visible)
                {
                    fim = MainExplorer_ListBox.SelectedItem as File_Info_Model;
                }
                else
                {
                    fim = MainExplorer_ListView.SelectedItem as File_Info_Model;
                }
                // EditDoc returns a dictionary entity. Its "edit_path" value is launched through
                // the shell.
                valrarex.Models.ServeRespone s = valrarex.Serves.ServeCloud.EditDoc(fim.File_ID);
                if (s.Status_Code == "200")
                {
                    System.Diagnostics.Process.Start((s.Entity as Dictionary<string, object>)["edit_path"].ToString());
                }
                else
                {
                    // Non-"200" edit results show the server message directly, not through
                    // ExceptionMessage.
                    MessageBox.Show(s.Message);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("目标文件不存在！");
            }
        }
        /// <summary>
        /// 右键菜单：详情
        /// </summary>
        private void ListView_Menu_Details(object sender, RoutedEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            File_Info_Model fim = null;
            if (MainExplorer_ListBox.Visibility == Visibility.Visible)
            {
                fim = MainExplorer_ListBox.SelectedItem as File_Info_Model;
            }
            else
            {
                fim = MainExplorer_ListView.SelectedItem as File_Info_Model;
            }
            // The view model fetches the details and returns them with a status. The DetailsWindow
            // is modal and opens only for "200".
            DetailsVM DVM = MpVM.ReFileDetails(fim);
            if (DVM.Status_Code == "200")
            {
                DetailsWindow dw = new DetailsWindow(DVM);
                dw.ShowDialog();
            }
            else
            {
                // The details status is wrapped into a ServeRespone so that the common error
                // display can be used.
                ServeRespone res = new ServeRespone();
                res.Status_Code = DVM.Status_Code;
                res.Message = DVM.Message;
                valrarex.Serves.ServeCloud.ExceptionMessage(res);
            }
        }

        /// <summary>
        /// 右键菜单：删除
        /// </summary>
        private void ListView_Menu_Recycle(object sender, RoutedEventArgs e)
        {
            // The confirmation comes before the ping check, so the prompt appears even when
            // offline.
            if (!(System.Windows.MessageBoxResult.OK == System.Windows.MessageBox.Show("是否删除", "提示", MessageBoxButton.OKCancel)))
            {
                return;
            }
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            // Collected into an ObservableCollection, the collection type ServeCloud.Operation is
            // given here and in the paste path.
            ObservableCollection<File_Info_Model> FIML = new ObservableCollection<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }

            // "recycle" uses an empty destination id. Only the checked items and the disk type
            // matter.
            ServeRespone res = valrarex.Serves.ServeCloud.Operation("recycle", "", MainPageVM.DiskType, FIML);
            if (res.Status_Code == "200")
            {
                PageRefresh(MainPageVM.DiskType);
            }
            else
            {
                if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                {
                    ServeCloud.ExceptionMessage(res);
                }
                else
                {
                    MpVM.ClearHandle();
                    ServeCloud.ExceptionMessage(res);
                    PageRefresh(MainPageVM.DiskType);
                }
            }
        }
        /// <summary>
        /// 右键菜单：重命名
        /// </summary>
        private void ListView_Menu_Rename(object sender, RoutedEventArgs e)
        {
            // Renames the selected item of the visible view, while the batch rename button uses
            // the first checked item.
            File_Info_Model fim = null;
            if (MainExplorer_ListBox.Visibility == Visibility.Visible)
            {
                fim = MainExplorer_ListBox.SelectedItem as File_Info_Model;
            }
            else
            {
                fim = MainExplorer_ListView.SelectedItem as File_Info_Model;
            }
            renameMP(fim);
        }
        public void renameMP(File_Info_Model fim)
        {
            Rename_Windows renameWindow;
            // Both branches build the same window from the item's File_T_Name and File_Ext, with
            // the "重命名" title.
            if (fim.Type == "folder")
            {
                renameWindow = new Rename_Windows(fim.File_T_Name, fim.File_Ext, "重命名");
            }
            else
            {
                renameWindow = new Rename_Windows(fim.File_T_Name, fim.File_Ext, "重命名");
            }
           
            renameWindow.ShowDialog();
            // Nothing happens when the dialog returns an empty name, or when the name equals
            // File_T_Name.
            if (renameWindow.New_Name != "")
            {
                if (!WindowAPIServe.PingIp())
                {
                    MessageBox.Show("网络链接出错");
                    return;
                }
                else if (fim.File_T_Name != renameWindow.New_Name)
                {
                    // The kind sent to the server is "folder" only when the item shows the folder
                    // icon resource; otherwise it is "file". The kind is therefore decided by
                    // DisplayIco, not by Type.
                    ServeRespone res = valrarex.Serves.ServeCloud.Rename(renameWindow.New_Name, fim.File_ID, (fim.DisplayIco == @"pack://application:,,,/valrarex;component/Resources/Main文件夹.png") ? "folder" : "file");
                    if (res.Status_Code == "200")
                    {
                        // File_Name is updated on the model before the reload, so the new name
                        // shows even if the refresh does not replace this model.
                        fim.File_Name = renameWindow.New_Name;
                        PageRefresh(MainPageVM.DiskType);
                    }
                    else
                    {
                        if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                        {
                            ServeCloud.ExceptionMessage(res);
                        }
                        else
                        {
                            MpVM.ClearHandle();
                            ServeCloud.ExceptionMessage(res);
                            PageRefresh(MainPageVM.DiskType);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 右键菜单：分享
        /// </summary>
        private void ListView_Menu_Share(object sender, RoutedEventArgs e)
        {
            // The clicked menu item's Tag names the kind of share, which is passed to Share_Run
            // together with the checked items.
            MenuItem menuItem = sender as MenuItem;
            List<File_Info_Model> FIML = new List<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            // Sharing nothing is refused with a prompt before the view model is called.
            if (FIML.Count == 0)
            {
                MessageBox.Show("请选择分享文件", "提示", MessageBoxButton.OK);
                return;
            }
            MpVM.Share_Run(menuItem.Tag.ToString(), FIML);
        }
        /// <summary>
        /// 右键菜单：转码
        /// </summary>
        private void ListView_Menu_Transtate(object sender, RoutedEventArgs e)
        {
            File_Info_Model fim = null;
            if (MainExplorer_ListBox.Visibility == Visibility.Visible)
            {
                fim = MainExplorer_ListBox.SelectedItem as File_Info_Model;
            }
            else
            {
                fim = MainExplorer_ListView.SelectedItem as File_Info_Model;
            }
            // Requests transcoding for the selected item of the visible view. No ping check comes
            // first.
            ServeRespone res = valrarex.Serves.ServeCloud.VideoTranstate(fim.File_ID);
            if (res.Status_Code == "200")
            {
                // On success, the status is set to "progess" locally. A later open then reports
                // that transcoding is running, and the context menu disables "转码".
                fim.Transcode_Status = "progess";
            }
            if (res.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(res);
            }
        }


        /// <summary>
        /// 右键菜单：定位到所在目录
        /// </summary>
        private void ListView_Menu_OpenParent(object sender, RoutedEventArgs e)
        {
            // Opens the folder that holds the selected item, then moves the main window's and the
            // page's selectors to match.
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            File_Info_Model fim = null;
            if (MainExplorer_ListBox.Visibility == Visibility.Visible)
            {
                fim = MainExplorer_ListBox.SelectedItem as File_Info_Model;
            }
            else
            {
                fim = MainExplorer_ListView.SelectedItem as File_Info_Model;
            }
            ServeRespone res = null;
            // A Father_ID of "0" means the item sits at a disk root. For cloud items that is id
            // "0" named "我的云盘"; for any other disk type, id "B_0" named "备份文件夹".
            if (fim.Father_ID != "0")
            {
                // The parent's name is fetched first, because OpenFolder needs both id and name
                // for the breadcrumb. If the lookup fails, the handler stops before opening
                // anything.
                ServeRespone parentInfo = ServeCloud.GetResourceInfo(fim.Father_ID, "folder", true);
                if (parentInfo.Status_Code != "200")
                {
                    ServeCloud.ExceptionMessage(parentInfo);
                    return;
                }
                res = MpVM.OpenFolder(fim.Father_ID, (parentInfo.Entity as Dictionary<string, object>)["name"].ToString(), "false", "all", true, "Open", fim.Disk_Type);
            }
            else
            {
                res = MpVM.OpenFolder(fim.Disk_Type == "cloud" ? "0" : "B_0", fim.Disk_Type == "cloud" ? "我的云盘" : "备份文件夹", "false", "all", true, "Open", fim.Disk_Type);
            }

            // The selectors are changed only after a successful open. For example, opening the
            // parent of x.png from the image view opens its folder, switches the top list to 0 and
            // the left list to 0, and the cleared flag stops LeftBtnSelected from reloading the
            // cloud root over it.
            if (res.Status_Code == "200")
            {
                if (fim.Disk_Type == "cloud")
                {
                    if (((Application.Current.MainWindow as MainWindow).MWTopBtnList.SelectedIndex != 0))
                    {
                        // MainWindow.MWTopSel is set just before the top list's selection is
                        // changed.
                        MainWindow.MWTopSel = true;
                        (Application.Current.MainWindow as MainWindow).MWTopBtnList.SelectedIndex = 0;
                    }
                    if (MainWindow.MP.MPLeftBtnL.SelectedIndex != 0)
                    {
                        // Cleared so that the "全部" handler, triggered by the index change on the
                        // next line, skips OpenDisk once.
                        openDiskOnAllSelected = false;
                        MainWindow.MP.MPLeftBtnL.SelectedIndex = 0;
                    }
                }
                if (fim.Disk_Type == "backup")
                {
                    // Backup items switch the main window's top list to index 1. The page's left
                    // list is not touched.
                    if (!((Application.Current.MainWindow as MainWindow).MWTopBtnList.SelectedIndex == 1))
                    {
                        MainWindow.MWTopSel = true;
                        (Application.Current.MainWindow as MainWindow).MWTopBtnList.SelectedIndex = 1;
                    }
                }
            }
            else
            {
                if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                {
                    ServeCloud.ExceptionMessage(res);
                }
                else
                {
                    MpVM.ClearHandle();
                    ServeCloud.ExceptionMessage(res);
                    PageRefresh(MainPageVM.DiskType);
                }
            }
        }
        /// <summary>
        /// 右键菜单：历史
        /// </summary>
        private void ListView_Menu_Histories(object sender, RoutedEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            // Uses the selection of whichever view is visible. With no selection, an empty id is
            // sent.
            string fid = "";
            if (MainExplorer_ListBox.Visibility == Visibility.Visible && MainExplorer_ListBox.SelectedItem != null)
            {
                fid = (MainExplorer_ListBox.SelectedItem as File_Info_Model).File_ID;
            }
            else if (MainExplorer_ListView.Visibility == Visibility.Visible && MainExplorer_ListView.SelectedItem != null)
            {
                fid = (MainExplorer_ListView.SelectedItem as File_Info_Model).File_ID;
            }

            // After a successful history call, the page is reloaded, so the list reflects the
            // server's current state.
            ServeRespone res = MpVM.History(fid);
            if (res.Status_Code != "200")
            {
                if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                {
                    ServeCloud.ExceptionMessage(res);
                }
                else
                {
                    MpVM.ClearHandle();
                    ServeCloud.ExceptionMessage(res);
                    PageRefresh(MainPageVM.DiskType);
                }
                return;
            }
            PageRefresh(MainPageVM.DiskType);

        }

        /// <summary>
        /// 列表链接：查看历史
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            // The clicked link's Tag carries the file id whose history is requested.
            TextBlock tb = sender as TextBlock;
            string id = tb.Tag.ToString();
            ServeRespone res = MpVM.History(id);
            if (res.Status_Code != "200")
            {
                if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                {
                    ServeCloud.ExceptionMessage(res);
                }
                else
                {
                    MpVM.ClearHandle();
                    ServeCloud.ExceptionMessage(res);
                    PageRefresh(MainPageVM.DiskType);
                }
                return;
            }
            PageRefresh(MainPageVM.DiskType);
        }
        /// <summary>
        /// 右键菜单：删除
        /// </summary>
        private void ListView_Menu_Delete(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 回收站按钮：还原
        /// </summary>
        private void ListView_Menu_Restore(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 地址栏按钮：左
        /// </summary>
        private void MainAddressBtnLeft_Click(object sender, RoutedEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            // Moves back through the view model's navigation history; "right" below moves forward.
            MpVM.HandleBtnClick("left");
        }
        /// <summary>
        /// 地址栏按钮：右
        /// </summary>
        private void MainAddressBtnRight_Click(object sender, RoutedEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            MpVM.HandleBtnClick("right");
        }
        /// <summary>
        /// 地址栏按钮：刷新
        /// </summary>
        private void MainAddressBtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the current location without a ping of its own. PageRefresh does that check
            // itself.
            PageRefresh(MainPageVM.DiskType);
        }
        /// <summary>
        /// 分享列表：浏览分享
        /// </summary>
        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            // The TextBlock's DataContext is the ShareModel row. A null row ignores the click.
            ShareModel sm = (sender as TextBlock).DataContext as ShareModel;
            if (sm != null)
            {
                ServeRespone res = null;
                // Shares received from others use Get_SFI_FM, and the user's own shares use
                // Get_SFI. Both start at folder "0" and pass the share's constraint.
                if (sm.IsForMeShare)
                {
                    res = ServeCloud.Get_SFI_FM(sm.Share_Number,"0",false, sm.share_constraint);
                }
                else
                {
                    res = ServeCloud.Get_SFI(sm.Share_Number, "0", false, sm.share_constraint);
                }
                if (res.Status_Code != "200")
                {
                    ServeCloud.ExceptionMessage(res);
                    return;
                }
                // The share's file list is refilled in place before the modal browser opens, so
                // the BrowseShare window sees the fresh contents.
                sm.SFI.Clear();
                foreach (var item in res.Entity as List<File_Info_Model>)
                {
                    sm.SFI.Add(item);
                }
                BrowseShare bs = new BrowseShare(sm);
                bs.ShowDialog();
            }

        }
        /// <summary>
        /// 取消分享
        /// </summary>
        private void DeleteShare_Click(object sender, RoutedEventArgs e)
        {
            // Confirm first, then ping. Only the checked shares are sent, and with none checked
            // nothing happens.
            if (!(System.Windows.MessageBoxResult.OK == System.Windows.MessageBox.Show("是否取消分享", "提醒", MessageBoxButton.OKCancel)))
            {
                return;
            }
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            List<ShareModel> sms = new List<ShareModel>();
            foreach (var item in MpVM.ShareList)
            {
                if (item.IsChecked)
                {
                    sms.Add(item);
                }
            }
            if (sms.Count > 0)
            {
                MpVM.Share_Delete(sms);
                // Only DeleteShare is disabled here; DeleteShare_Click_1 also disables the other
                // two buttons.
                DeleteShare.IsEnabled = false;
            }
        }
        /// <summary>
        /// 重新分享
        /// </summary>
        private void UpDateShare_1_Click(object sender, RoutedEventArgs e)
        {
            // Takes the first checked share, so at least one must be checked when the update
            // button is clicked.
            ShareModel sm = null;
            foreach (var item in MpVM.ShareList)
            {
                if (item.IsChecked)
                {
                    sm = item;
                    break;
                }
            }
            // Reloads the share's root file list before editing. A failed load stops before the
            // Create_Share window opens.
            ServeRespone res = ServeCloud.Get_SFI(sm.Share_Number, "0", false, sm.share_constraint);
            if (res.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(res);
                return;
            }

            // Opens Create_Share as a modeless window with the files, the share type and the
            // existing ShareModel.
            Create_Share cs = new Create_Share(res.Entity as List<File_Info_Model>, sm.Share_Type, sm);
            cs.Show();
        }
        /// <summary>
        /// 删除分享
        /// </summary>
        private void DeleteShare_Click_1(object sender, RoutedEventArgs e)
        {
            // Same flow as DeleteShare_Click, but it also disables DeleteShare_1 and UpDateShare_1
            // afterwards.
            if (!(System.Windows.MessageBoxResult.OK == System.Windows.MessageBox.Show("是否删除分享", "提醒", MessageBoxButton.OKCancel)))
            {
                return;
            }
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            List<ShareModel> sms = new List<ShareModel>();
            foreach (var item in MpVM.ShareList)
            {
                if (item.IsChecked)
                {
                    sms.Add(item);
                }
            }
            if (sms.Count > 0)
            {
                MpVM.Share_Delete(sms);
                DeleteShare.IsEnabled = false;
                DeleteShare_1.IsEnabled = false;
                UpDateShare_1.IsEnabled = false;
            }
        }
        /// <summary>
        /// 单个checkbox事件
        /// </summary>
        private void ShareCheck_Click(object sender, RoutedEventArgs e)
        {
            // Keeps a running count in the view model instead of recounting the list. Unchecking
            // any row also clears the header check-all.
            CheckBox cb = sender as CheckBox;
            if (!cb.IsChecked.Value)
            {
                MpVM.shareCheckCount--;
                MpVM.shareisc.IsChecked = false;
            }
            else if (cb.IsChecked.Value)
            {
                MpVM.shareCheckCount++;
            }

            // The count read here sets the buttons. More than one enables the delete buttons,
            // exactly one also enables update, and less than one disables all three.
            if (MpVM.sharecheckCount > 1)
            {
                DeleteShare.IsEnabled = true;
                DeleteShare_1.IsEnabled = true;
                UpDateShare_1.IsEnabled = false;
            }
            else if (MpVM.sharecheckCount < 1)
            {
                DeleteShare.IsEnabled = false;
                DeleteShare_1.IsEnabled = false;
                UpDateShare_1.IsEnabled = false;
            }
            else
            {
                DeleteShare.IsEnabled = true;
                DeleteShare_1.IsEnabled = true;
                UpDateShare_1.IsEnabled = true;
            }
        }
        /// <summary>
        /// 全选checkbox
        /// </summary>
        private void ShareCheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Copies the header state to every share and then sets the counter outright: 0 when
            // unchecking, ShareList.Count when checking.
            foreach (ShareModel item in MpVM.ShareList)
            {
                item.IsChecked = MpVM.shareisc.IsChecked;
            }
            if (!MpVM.shareisc.IsChecked)
            {
                MpVM.shareCheckCount = 0;
                DeleteShare.IsEnabled = false;
                DeleteShare_1.IsEnabled = false;
                UpDateShare_1.IsEnabled = false;
            }
            else
            {
                // For example, 3 shares give a count of 3, which enables delete but not update. A
                // single share also enables update, and an empty list disables all three.
                MpVM.shareCheckCount = MpVM.ShareList.Count;
                if (MpVM.shareCheckCount > 1)
                {
                    DeleteShare.IsEnabled = true;
                    DeleteShare_1.IsEnabled = true;
                    UpDateShare_1.IsEnabled = false;
                }
                else if (MpVM.sharecheckCount == 1)
                {
                    DeleteShare.IsEnabled = true;
                    DeleteShare_1.IsEnabled = true;
                    UpDateShare_1.IsEnabled = true;
                }
                else
                {
                    DeleteShare.IsEnabled = false;
                    DeleteShare_1.IsEnabled = false;
                    UpDateShare_1.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 回收站，还原
        /// </summary>
        private void TopBtnRrestore_Click(object sender, RoutedEventArgs e)
        {

            // Restoring has no confirmation prompt; only the ping check runs first.
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }

            ObservableCollection<File_Info_Model> FIML = new ObservableCollection<File_Info_Model>();
            foreach (var fim in MpVM.RecycleList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            // "restore" takes an empty destination; the checked recycle bin items are the only
            // payload.
            ServeRespone res = valrarex.Serves.ServeCloud.Operation("restore", "", MainPageVM.DiskType, FIML);
            if (res.Status_Code == "200")
            {
                // On success, the server's message is shown and the restored items are removed
                // from the local list instead of reloading it.
                MessageBox.Show(res.Message);
                foreach (var fim in FIML)
                {
                    MpVM.RecycleList.Remove(fim);
                }
                TopBtnDeleteRecycle.IsEnabled = false;
            }
            else
            {
                ServeCloud.ExceptionMessage(res);
            }
            // The header check-all is cleared whether the call succeeded or failed.
            MpVM.recycleisc.IsChecked = false;
        }
        /// <summary>
        /// 回收站，删除
        /// </summary>
        private void TopBtnDeleteRecycle_Click(object sender, RoutedEventArgs e)
        {
            // Permanent deletion asks for confirmation before the ping check.
            if (!(System.Windows.MessageBoxResult.OK == System.Windows.MessageBox.Show("是否彻底删除", "提示", MessageBoxButton.OKCancel)))
            {
                return;
            }
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }

            ObservableCollection<File_Info_Model> FIML = new ObservableCollection<File_Info_Model>();
            foreach (var fim in MpVM.RecycleList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            // "delete" removes the checked recycle bin items; on success they are dropped from the
            // local list.
            ServeRespone res = valrarex.Serves.ServeCloud.Operation("delete", "", MainPageVM.DiskType, FIML);
            if (res.Status_Code == "200")
            {
                MessageBox.Show(res.Message);
                foreach (var fim in FIML)
                {
                    MpVM.RecycleList.Remove(fim);
                }
                MpVM.recycleisc.IsChecked = false;
                TopBtnDeleteRecycle.IsEnabled = false;
            }
            else
            {
                ServeCloud.ExceptionMessage(res);
            }
            MpVM.recycleisc.IsChecked = false;
        }
        /// <summary>
        /// 回收站，全选
        /// </summary>
        private void RecycleCheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Copies the header state to every recycle bin item. Only TopBtnDeleteRecycle is
            // updated here.
            foreach (File_Info_Model item in MpVM.RecycleList)
            {
                item.IsChecked = MpVM.recycleisc.IsChecked;
            }
            // Checking the header enables permanent delete only when the list is not empty.
            if (MpVM.recycleisc.IsChecked)
            {
                if (MpVM.RecycleList.Count == 0)
                {
                    TopBtnDeleteRecycle.IsEnabled = false;
                }
                else if (MpVM.RecycleList.Count > 0)
                {
                    TopBtnDeleteRecycle.IsEnabled = true;
                }
                else
                {
                    TopBtnDeleteRecycle.IsEnabled = false;
                }
            }
            else if (!MpVM.recycleisc.IsChecked)
            {
                TopBtnDeleteRecycle.IsEnabled = false;
            }
        }
        /// <summary>
        /// 回收站，单个checkbox
        /// </summary>
        private void RecycleCheck_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking a row clears the header check-all. The loop then decides whether any row
            // is still checked.
            CheckBox cb = sender as CheckBox;
            if (cb.IsChecked == false)
                MpVM.recycleisc.IsChecked = false;
            int count = 0;
            // The loop stops at the first checked row and enables the button. For example, with
            // [unchecked, checked, …], i=0 gives count 0, i=1 gives count 1, and it breaks there.
            for (int i = 0; i < MpVM.RecycleList.Count; i++)
            {
                if (MpVM.RecycleList[i].IsChecked)
                {
                    count++;
                }
                if (count >= 1)
                {
                    TopBtnDeleteRecycle.IsEnabled = true;
                    break;
                }
                // The button is disabled only when the last row is reached with no checks. An
                // empty list runs no iterations and leaves the button as it was.
                if (i == MpVM.RecycleList.Count - 1 && count == 0)
                {
                    TopBtnDeleteRecycle.IsEnabled = false;
                }
            }
        }
        /// <summary>
        ///回收站打开提示
        /// </summary>
        private void FN_TB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).MyMessageList.Add(new MyMessageBox(null, "回收站中不支持打开操作"));
        }

        /// <summary>
        /// In the thumbnail view, SelectAll selects every container, and ListBoxItem_Selected
        /// checks each model. In the list view, the header box is checked and a Click is raised on
        /// it, so CheckBox_Click pushes the state to every item.
        /// </summary>
        private void LisBoxAllClick(object sender, RoutedEventArgs e)
        {
            if (MainExplorer_ListBox.Visibility == Visibility.Visible)
            {
                MainExplorer_ListBox.SelectAll();
            }
            else
            {
                ListViewCheckAll.IsChecked = true;
                ListViewCheckAll.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void ListBoxUpLoad(object sender, RoutedEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            MenuItem m = sender as MenuItem;
            // The menu item's Tag decides between file upload ("上传文件") and folder upload. Both go
            // into the folder currently shown.
            if (m.Tag.ToString() == "上传文件")
            {
                MainPageControl.Up_Run("文件", MainPageVM.FileIDNow);
            }
            else
            {
                MainPageControl.Up_Run("文件夹", MainPageVM.FileIDNow);
            }
        }

        private void ListBoxCreateFolder(object sender, RoutedEventArgs e)
        {
            // Context-menu copy of TopBtnCreateFolder_Click, with the same prompt, ping check,
            // creation call and error split.
            Rename_Windows renameWindow = new Rename_Windows("新建文件夹", "", "新建文件夹");
            renameWindow.ShowDialog();
            if (renameWindow.New_Name != "")
            {
                if (!WindowAPIServe.PingIp())
                {
                    MessageBox.Show("网络链接出错");
                    return;
                }
                ServeRespone res = ServeCloud.Creat_Folder(MainPageVM.FileIDNow, new List<string> { renameWindow.New_Name }, MainPageVM.DiskType);
                if (res.Status_Code != "200")
                {
                    if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                    {
                        ServeCloud.ExceptionMessage(res);
                    }
                    else
                    {
                        MpVM.ClearHandle();
                        ServeCloud.ExceptionMessage(res);
                        PageRefresh(MainPageVM.DiskType);
                    }
                }
                else
                {
                    PageRefresh(MainPageVM.DiskType);
                }
            }
        }

        /// <summary>
        /// Refresh from the blank-area context menu.
        /// </summary>
        private void ListBoxRefresh(object sender, RoutedEventArgs e)
        {
            PageRefresh(MainPageVM.DiskType);
        }

        private void 文件剪切_Click(object sender, RoutedEventArgs e)
        {
            // Collects the checked items and replaces the clipboard. With nothing checked, the
            // clipboard ends up empty and a prompt is shown.
            List<File_Info_Model> FIML = new List<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            this.SetCopyFile(FIML);
            if (Copy_List.Count == 0)
            {
                MessageBox.Show("请选择文件");
            }
            else
            {
                // "move" is set only when something was cut, so an empty selection leaves the
                // previous mode in place.
                MoveOrCopy = "move";
            }
        }

        private void 文件复制_Click(object sender, RoutedEventArgs e)
        {
            List<File_Info_Model> FIML = new List<File_Info_Model>();
            foreach (var fim in MpVM.ExplorerList)
            {
                if (fim.IsChecked)
                {
                    FIML.Add(fim);
                }
            }
            this.SetCopyFile(FIML);
            if (Copy_List.Count == 0)
            {
                MessageBox.Show("请选择文件");
            }
            else
            {
                // "copy" is set only when the clipboard received items.
                MoveOrCopy = "copy";
            }
        }
        /*----------功能函数区----------*/
        private void Border_Initialized(object sender, EventArgs e)
        {
            // Removes the search border's ToolTip as soon as the element is initialised.
            this.SeachBor.ToolTip = null;
        }
        /// <summary>
        /// 刷新页面
        /// </summary>
        private void PageRefresh(string DiskType)
        {
            // Reloads whatever MainPageVM.FileIDNow names. Upload and create-folder stay disabled
            // unless the reload reopens a real folder.
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }

            ServeRespone res = null;
            MpVM.BtnUp.TopBtnIsE = false;
            MpVM.BtnCreate.TopBtnIsE = false;
            // Category ids reload through Classify with the id, a label and the id again. "search"
            // reruns PageSearch with the text still in the box. Any other id reopens that folder
            // by id and name with false/null.
            switch (MainPageVM.FileIDNow)
            {
                case "document":
                    res = MpVM.Classify("document", "文档", "document");
                    break;
                case "image":
                    res = MpVM.Classify("image", "图片", "image");
                    break;
                case "music":
                    res = MpVM.Classify("music", "音乐", "music");
                    break;
                case "video":
                    res = MpVM.Classify("video", "视频", "video");
                    break;
                case "other":
                    res = MpVM.Classify("other", "其他", "other");
                    break;
                case "search":
                    res = PageSearch();
                    break;
                default:
                    res = MpVM.OpenFolder(MainPageVM.FileIDNow, MainPageVM.FileNameNow, "false", "all", false, null, MainPageVM.DiskType);
                    // Only a real folder enables upload and create-folder.
                    MpVM.BtnUp.TopBtnIsE = true;
                    MpVM.BtnCreate.TopBtnIsE = true;
                    break;
            }
            // Runs after every reload path: it clears the selections and disables the
            // per-selection buttons and check-all states before the result is checked.
            MainExplorer_ListBox.SelectedIndex = -1;
            MainExplorer_ListView.SelectedIndex = -1;
            MpVM.BtnDown.TopBtnIsE = false;
            MpVM.BtnShare.TopBtnIsE = false;
            MpVM.BtnDelete.TopBtnIsE = false;
            MpVM.shareisc.IsChecked = false;
            MpVM.recycleisc.IsChecked = false;
            if (res.Status_Code != "200")
            {
                // A "410" result falls back to disk id "0". The DiskType argument "cloud" opens
                // "我的云盘" on the cloud disk; any other value opens "备份文件夹" on the backup disk. A
                // failed fallback is reported; a successful one enables upload and create-folder.
                if (res.Status_Code == "410")
                {
                    res = MpVM.OpenFolder("0", DiskType == "cloud" ? "我的云盘" : "备份文件夹", "false", "all", false, null, DiskType == "cloud" ? "cloud" : "backup");
                    if (res.Status_Code != "200")
                    {
                        ServeCloud.ExceptionMessage(res);
                        return;
                    }
                    else
                    {
                        MpVM.BtnUp.TopBtnIsE = true;
                        MpVM.BtnCreate.TopBtnIsE = true;
                        return;
                    }
                }
                // Any other failure only shows the message. The page keeps whatever the failed
                // call left behind.
                ServeCloud.ExceptionMessage(res);
            }
        }

        /*----------网格样式----------*/

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovered names turn blue, and folders get a hand cursor to show that a click opens
            // them.
            TextBlock tb = sender as TextBlock;
            tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF2F92F2"));
            File_Info_Model fim = tb.DataContext as File_Info_Model;
            if (fim.Type == "folder")
            {
                tb.Cursor = Cursors.Hand;
            }
            else
            {
                tb.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// On leaving, the colour goes back to red for locked items and dark grey otherwise. A
        /// TextBlock without a File_Info_Model is skipped.
        /// </summary>
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            File_Info_Model fim = tb.DataContext as File_Info_Model;
            if (fim != null)
            {
                if (fim.IsLock)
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
        /// A single click on a name opens it. Folders go straight to OpenFolder; for files, a lock
        /// shows its reason and anything else enters the preview flow.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            TextBlock tb = sender as TextBlock;
            File_Info_Model fim = tb.DataContext as File_Info_Model;
            if (fim == null)
            {
                return;
            }
            // The folder test comes before the lock test, so the lock message is reached only for
            // files here.
            if (fim.Type == "folder")
            {
                ServeRespone res = MpVM.OpenFolder(fim.File_ID, fim.File_Name, "false", "all", true, "Open", MainPageVM.DiskType);
                if (res.Status_Code != "200")
                {
                    ServeCloud.ExceptionMessage(res);
                    return;
                }
            }
            else
            {
                if (fim.IsLock)
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            new MyMessageBox(null, fim.Lock_Reason).Show();
                        }));
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // The file is checked before its preview opens, so it stays marked in the
                    // list.
                    fim.IsChecked = true;
                    try
                    {
                        PreViewModel pvm = ServeCloud.Get_PreView_Uril(fim);
                        if (pvm.IsPreView)
                        {
                            if (pvm.Status_code == "200")
                            {
                                if (fim.Type == "image")
                                {
                                    List<File_Info_Model> sourceList = new List<File_Info_Model>();
                                    foreach (var item in MainWindow.MP.MpVM.ExplorerList)
                                    {
                                        if (item.Type == "image")
                                        {
                                            sourceList.Add(item);
                                        }
                                    }
                                    imp = new ImagePreview(sourceList, fim.ThisIndex(sourceList));
                                    imp.Show();
                                }
                                else if (fim.Type == "video" || fim.Type == "music")
                                {
                                    // The transcoding states and outcomes match the other open
                                    // paths; only the number in the prompt differs.
                                    if (fim.File_Ext.Equals("3gptest", StringComparison.OrdinalIgnoreCase) || fim.File_Ext.Equals("avitest", StringComparison.OrdinalIgnoreCase) || fim.File_Ext.Equals("movtest", StringComparison.OrdinalIgnoreCase))
                                    {
                                        switch (fim.Transcode_Status)
                                        {
                                            case "wait":
                                                if (MessageBox.Show("当前格式不支持播放，是否转码[104]", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                                {
                                                    ServeRespone tran = valrarex.Serves.ServeCloud.VideoTranstate(fim.File_ID);
                                                    if (tran.Status_Code != "200")
                                                    {
                                                        ServeCloud.ExceptionMessage(tran);
                                                    }
                                                }
                                                break;
                                            case "progess":
                                                MessageBox.Show("视频正在转码，请稍等");
                                                break;
                                            case "success":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "fail":
                                                MessageBox.Show("转码失败，无法播放");
                                                break;
                                            case "none":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                            case "notran":
                                                vmp = new VideoPlayer(pvm.Url);
                                                vmp.Show();
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        vmp = new VideoPlayer(pvm.Url);
                                        vmp.Show();
                                    }
                                }
                                else if (fim.Type == "document" || fim.Type == "other")
                                {
                                    Process.Start(pvm.Url);
                                }
                            }
                            else
                            {
                                ServeRespone response = new ServeRespone();
                                response.Status_Code = pvm.Status_code;
                                response.Message = pvm.Message;
                                valrarex.Serves.ServeCloud.ExceptionMessage(response);
                            }
                        }
                        else
                        {
                            if (MessageBox.Show("暂不支持此类文件，是否下载后查看？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                LoadOpen(fim);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("目标文件不存在！");
                    }
                }
            }
        }
        /// <summary>
        /// 排序
        /// </summary>
        private void ListViewHeader_MouseDown(object sender, RoutedEventArgs e)
        {
            // 表头里的全选框的点击不排序
            if (e.OriginalSource != sender) return;
            // The header's Name identifies the column that SortEx sorts by.
            GridViewColumnHeader gvh = sender as GridViewColumnHeader;
            MpVM.SortEx(gvh.Name);
        }

        private void ContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            // Sets up the blank-area menu. In search and category views, only "刷新" and "全选" work,
            // and "全选" is turned off when PageCount reads "0项".
            ContextMenu menu = sender as ContextMenu;
            if (MainPageVM.FileIDNow == "search" || MainPageVM.FileIDNow == "document" || MainPageVM.FileIDNow == "image" || MainPageVM.FileIDNow == "music" || MainPageVM.FileIDNow == "video" || MainPageVM.FileIDNow == "other")
            {
                foreach (MenuItem menuItem in menu.Items)
                {
                    if (menuItem.Name == "刷新" || menuItem.Name == "全选")
                    {
                        menuItem.IsEnabled = true;
                        if (menuItem.Name == "全选")
                        {
                            if (MpVM.PageCount == "0项")
                            {
                                menuItem.IsEnabled = false;
                            }
                        }
                        continue;
                    }
                    else
                    {
                        menuItem.IsEnabled = false;
                    }
                }
            }
            else
            {
                foreach (MenuItem menuItem in menu.Items)
                {
                    // Paste uses the same clipboard rule as the More menu, but without checking
                    // the breadcrumb, since search and category views are handled above.
                    if (menuItem.Name == "粘贴")
                    {
                        if (Copy_List.Count > 0)
                        {
                            if (MoveOrCopy == "move" && CFimID == MainPageVM.FileIDNow)
                            {
                                menuItem.IsEnabled = false;
                            }
                            else
                            {
                                menuItem.IsEnabled = true;
                            }
                        }
                        else
                        {
                            menuItem.IsEnabled = false;
                        }
                    }
                    else if (menuItem.Name == "全选")
                    {
                        // "全选" is turned off when PageCount reads "0项"; otherwise this branch
                        // leaves its state unchanged.
                        if (MpVM.PageCount == "0项")
                        {
                            menuItem.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // Every other entry in a real folder is enabled.
                        menuItem.IsEnabled = true;
                    }
                }
            }
        }

        #region 拖出文件
        /// <summary>
        /// Paths taken from the drag's FileDrop data. They are kept until the hooked mouse-up
        /// consumes them, and null while no file drag is active.
        /// </summary>
        private string[] filenames;

        private void EXTab_DragEnter(object sender, DragEventArgs e)
        {

            // GetData returns null when the drag carries no file paths, which leaves the hook off.
            filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
            //拖入的不是文件时不开启钩子
            if (filenames == null)
            {
                return;
            }
            //开启钩子  
            MH.SetHook();
            //事件订阅  
            MH.MouseUpEvent += MH_MouseUpEvent;

        }

        private void EXTab_DragLeave(object sender, DragEventArgs e)
        {
            // The handler is detached before the hook is removed, so that no late mouse-up reaches
            // it.
            MH.MouseUpEvent -= MH_MouseUpEvent;
            MH.UnHook();
        }

        private void MH_MouseUpEvent(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            List<string> list_file = new List<string>();
            List<string> list_folder = new List<string>();
            // Each dropped path is sorted into files or folders by what exists on disk; a path
            // that is neither is ignored.
            foreach (string fn in filenames)
            {
                if (File.Exists(fn))
                {
                    list_file.Add(fn);
                }
                else if (Directory.Exists(fn))
                {
                    list_folder.Add(fn);
                }
            }
            // The drag state and hook are cleared before any network call, so a failed check still
            // leaves the hook off.
            filenames = null;
            MH.MouseUpEvent -= MH_MouseUpEvent;
            MH.UnHook();

            // The session is checked with IsEfficacy once per drop, before either upload starts.
            ServeRespone sr = ServeCloud.IsEfficacy();
            if (sr.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(sr);
                return;
            }
            if (list_file.Count > 0)
            {
                // Uploads run on thread-pool tasks. The lambdas read MainPageVM.FileIDNow and
                // DiskType when the task runs, not when the drop happened.
                Task uploadTask = new Task(() => { LoadPageControl.Get_Up_Load_List(list_file, MainPageVM.FileIDNow, MainPageVM.DiskType); });
                uploadTask.Start();
            }

            if (list_folder.Count > 0)
            {
                // Folders take a separate upload path from single files. Both may start for one
                // drop.
                Task uploadTask = new Task(() => { MainPageControl.UpLoad_Folder_Run(list_folder, MainPageVM.FileIDNow, MainPageVM.DiskType); });
                uploadTask.Start();
            }

        }

        #endregion

        private void TextBlock_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            // Opens the web client with a temporary token. With web_url W and token T, the address
            // is W + "login_terminal?redirect=" + W + "recdrive&token=" + T.
            ServeRespone res = valrarex.Serves.ServeCloud.GetTempToken();
            if (res.Status_Code == "200")
            {
                Dictionary<string, object> dic = res.Entity as Dictionary<string, object>;
                string url = dic["web_url"].ToString() + "login_terminal?redirect=" + dic["web_url"].ToString() + "recdrive&token=" + dic["temp_token"].ToString();
                try
                {
                    // Shell launch of the composed address. A failure is reported as a missing
                    // default browser.
                    Process.Start(url);
                }
                catch (Exception)
                {
                    MessageBox.Show("未找到默认浏览器。推荐使用Firefox、Chrome浏览器，并设置为默认浏览器");
                }
            }
            else
            {
                ServeCloud.ExceptionMessage(res);
            }
        }

        /// <summary>
        /// list分页设置界面宽度
        /// </summary>
        public void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The breadcrumb width is copied into the view model on every resize.
            MpVM.AddressWidth = AddressGrid.ActualWidth;
            // A list view with zero width is skipped, which also avoids setting widths from a
            // collapsed view.
            if (!(MainExplorer_ListView.ActualWidth == 0))
            {
                GridView gridView = MainExplorer_ListView.View as GridView;
                // The first four columns get 40%, 15%, 15% and 15% of the width. For example, 1000
                // px gives 400, 150, 150 and 150, which leaves 150 px not set by these lines.
                gridView.Columns[0].Width = MainExplorer_ListView.ActualWidth * 4 / 10;
                gridView.Columns[1].Width = MainExplorer_ListView.ActualWidth * 3 / 20;
                gridView.Columns[2].Width = MainExplorer_ListView.ActualWidth * 3 / 20;
                gridView.Columns[3].Width = MainExplorer_ListView.ActualWidth * 3 / 20;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the overflow breadcrumb list through the view model's MorePVis.
            if (MpVM.MorePVis == Visibility.Visible)
            {
                MpVM.MorePVis = Visibility.Collapsed;
            }
            else
            {
                MpVM.MorePVis = Visibility.Visible;
            }
        }

        private void Bd_Loaded(object sender, RoutedEventArgs e)
        {
            // Stores each breadcrumb's rendered width on its model once it has loaded.
            Border b = sender as Border;
            AddressItemModel aim = b.DataContext as AddressItemModel;
            // Assumes the border's first visual child is the StackPanel holding the crumb text.
            StackPanel s = VisualTreeHelper.GetChild(b, 0) as StackPanel;
            aim.PathWidth = s.ActualWidth;
        }

        private void L_Selected(object sender, RoutedEventArgs e)
        {
            // Choosing an entry in the breadcrumb list opens that folder and records it in
            // history.
            AddressItemModel AIM = (sender as ListBoxItem).DataContext as AddressItemModel;
            ServeRespone res = MpVM.OpenFolder(AIM.File_ID, AIM.AddressBtnName, "false", "all", true, "Open", MainPageVM.DiskType);
            if (res.Status_Code != "200")
            {
                // Failures use the common split: history is kept for "401" and "4011" to "4015",
                // and cleared with a reload for any other code.
                if (res.Status_Code == "401" || res.Status_Code == "4011" || res.Status_Code == "4012" || res.Status_Code == "4013" || res.Status_Code == "4014" || res.Status_Code == "4015")
                {
                    ServeCloud.ExceptionMessage(res);
                }
                else
                {
                    MpVM.ClearHandle();
                    ServeCloud.ExceptionMessage(res);
                    PageRefresh(MainPageVM.DiskType);
                }
            }
        }

        private void AddressMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any click on a breadcrumb closes the overflow list first, even when the ping check
            // then fails.
            if (MorePath.Visibility == Visibility.Visible)
            {
                MpVM.MorePVis = Visibility.Collapsed;
            }
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            TextBlock tb = sender as TextBlock;
            // A category or search crumb only reloads the current view. "0" returns to the disk
            // root, and any other tag opens that folder id with the crumb's text as its name.
            switch (tb.Tag.ToString())
            {
                case "document":
                    PageRefresh(MainPageVM.DiskType);
                    break;
                case "image":
                    PageRefresh(MainPageVM.DiskType);
                    break;
                case "music":
                    PageRefresh(MainPageVM.DiskType);
                    break;
                case "video":
                    PageRefresh(MainPageVM.DiskType);
                    break;
                case "other":
                    PageRefresh(MainPageVM.DiskType);
                    break;
                case "search":
                    PageRefresh(MainPageVM.DiskType);
                    break;
                case "0":
                    // When another left item is active, selecting item 0 lets LeftBtnSelected load
                    // the location through OpenDisk. Only when item 0 is already selected is the
                    // root opened directly.
                    if (MPLeftBtnL.SelectedIndex != 0)
                    {
                        MPLeftBtnL.SelectedIndex = 0;
                    }
                    else
                    {
                        ServeRespone res = MpVM.OpenFolder(tb.Tag.ToString(), tb.Text, "false", "all", true, "Open", MainPageVM.DiskType);
                        if (res.Status_Code != "200")
                        {
                            ServeCloud.ExceptionMessage(res);
                        }
                    }
                    break;
                default:
                    {
                        ServeRespone res = MpVM.OpenFolder(tb.Tag.ToString(), tb.Text, "false", "all", true, "Open", MainPageVM.DiskType);
                        if (res.Status_Code != "200")
                        {
                            ServeCloud.ExceptionMessage(res);
                        }
                    }
                    break;
            }
        }

        private void AddressBtnList_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border b = sender as Border;
            PageBtn pb = b.DataContext as PageBtn;
            // Each page button's model is handed to the view model, which decides which page to
            // load.
            MpVM.PageBtnClick(pb);
        }

        private void MainExplorer_ListBox_ScrollChanged(object sender, RoutedEventArgs e)
        {
        }

        private bool IsChildVisibleInParent(FrameworkElement child, FrameworkElement parent)
        {
            // The child's bounds are mapped into the parent's coordinates and then tested for
            // overlap, so partial visibility counts. For example, a child from y=-10 to y=10 in a
            // parent 100 high overlaps and gives true. TransformToAncestor throws when the parent
            // is not an ancestor of the child.
            GeneralTransform gt = child.TransformToAncestor(parent);
            Rect childRect = gt.TransformBounds(new Rect(new System.Windows.Point(0, 0), child.RenderSize));
            Rect parentRect = new Rect(new System.Windows.Point(0, 0), parent.RenderSize);
            return parentRect.IntersectsWith(childRect);
        }

        private void gifImg_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // When a thumbnail fails to load, its model's icon is replaced by the one Get_Image
            // returns for the file's type and extension.
            Image image = sender as Image;
            File_Info_Model fim = image.DataContext as File_Info_Model;
            fim.DisplayIco = ServeCloud.Get_Image(fim.Type, fim.File_Ext);
        }
    }
}
