/*
 * Drives the main file-browser page: it loads folders, categories, search results, share lists and
 * the recycle bin, builds the breadcrumb bar and page buttons, keeps back/forward history, sorts
 * the list and switches toolbar buttons on or off from the checked items. Folder, category and
 * search loads all follow the same path: bump the static AsynPriority, clear the lists, set the
 * static current id, name and DiskType, rebuild the address bar, then start a BackgroundWorker.
 * ApplyOpenWorkerResult applies the worker's result only if no newer load has started since. Share
 * and recycle loads skip the address bar step. State is shared through static members and through
 * controls reached via MainWindow.MP, which must be set before any load or DiskType assignment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using valrarex.Commands;
using valrarex.Controls;
using valrarex.Models;
using valrarex.Properties;
using valrarex.Serves;
using valrarex.View;

namespace valrarex.ViewModels
{
    /// <summary>
    /// INotifyPropertyChanged is raised by hand, and only by some setters (MPLeftBtnLSelectInt,
    /// PageCount, MorePVis, loadingVis, shareCheckCount and the "Pages" notice in GetPageList).
    /// Other properties change without notifying bindings.
    /// </summary>
    public class MainPageVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// -1 means the history is empty. After the first HandleListAdd it is 0. It stays within
        /// 0..Count-1 of cloudHandleList as long as HandleListAdd and ClearHandle are the only
        /// writers.
        /// </summary>
        private int cloudHandleCount = -1;//当前访问文件的位置下标
        private int mPLeftBtnLSelectInt = 0;//选中的业务分类ID,页面跳转时默认为零，1为文档2为图片，3为音乐，4为视频，5为其他
        #region Models绑定
        #region 上部属性
        private string pageCount;
        private MainTopBtnModel btnUp;
        private MainTopBtnModel btnDown;
        private MainTopBtnModel btnShare;
        private MainTopBtnModel btnDelete;
        private MainTopBtnModel btnCreate;
        private MainTopBtnModel btnBackups;
        private MainTopBtnModel btnMore;
        private MainTopBtnModel topBtnRrestore;
        private MainTopBtnModel topBtnDeleteRecycle;
        private MainTopBtnModel addressBtnLeft;
        private MainTopBtnModel addressBtnRight;
        private MainTopBtnModel addressBtnRefresh;
        private MainTopBtnModel addressBtnMore;
        private MainTopBtnModel addressBtnSearch;
        private MainTopBtnModel addressBtnList;
        private MainTopBtnModel addressBtnBox;
        /// <summary>
        /// This is the collection the view shows, so its order can be changed by SortEx. It is
        /// created lazily by the ExplorerList getter, so read it through that property.
        /// </summary>
        private ObservableCollection<File_Info_Model> explorerList;
        /// <summary>
        /// Holds the same items as ExplorerList, but always in the order the service returned them.
        /// SortEx reads from this copy, so each sort starts from load order rather than from the
        /// previous sort.
        /// </summary>
        private List<File_Info_Model> _explorerList = new List<File_Info_Model>();
        private ObservableCollection<File_Info_Model> recycleList = new ObservableCollection<File_Info_Model>();
        #region 访问历史列表
        /// <summary>
        /// History entries for back/forward. HandleListAdd caps the list at 20 entries by dropping
        /// the oldest one.
        /// </summary>
        private List<HandleModel> cloudHandleList = new List<HandleModel>();
        public List<HandleModel> CloudHandleList { get => cloudHandleList; set => cloudHandleList = value; }
        #endregion
        #endregion
        #region 属性更改
        #region 状态属性
        /// <summary>
        /// Static, but its setter reads MainWindow.MP.MpVM, so the arrow state it computes comes
        /// from that instance's history, not from any other MainPageVM.
        /// </summary>
        public static string DiskType
        {
            get { return disktype; }
            set
            {
                /*
                 * disk_type = cloud,backup,share,recycle,search,everyone
                 * 要求显示为云盘/……/备份文件夹/……
                 */
                if (value == "backup")
                {
                    // Backup folders are browsed with the same history and arrows as the cloud
                    // disk, so "backup" is stored as "cloud". The getter therefore never returns
                    // "backup".
                    value = "cloud";
                }
                disktype = value;
                if (value == "cloud")
                {
                    // An empty or single-entry history leaves nothing to go back or forward to.
                    if (MainWindow.MP.MpVM.cloudHandleList.Count <= 1)
                    {
                        MainWindow.MP.MpVM.AddressBtnLeft.TopBtnIsE = false;
                        MainWindow.MP.MpVM.AddressBtnRight.TopBtnIsE = false;
                    }
                    else
                    {
                        // Same rule as the CloudHandleCount setter. Example: with 4 entries, index
                        // 0 enables only forward, index 3 only back, and index 1 or 2 both.
                        if (MainWindow.MP.MpVM.CloudHandleCount == 0)
                        {
                            MainWindow.MP.MpVM.AddressBtnLeft.TopBtnIsE = false;
                            MainWindow.MP.MpVM.AddressBtnRight.TopBtnIsE = true;
                        }
                        else if (MainWindow.MP.MpVM.CloudHandleCount == MainWindow.MP.MpVM.cloudHandleList.Count - 1)
                        {
                            MainWindow.MP.MpVM.AddressBtnLeft.TopBtnIsE = true;
                            MainWindow.MP.MpVM.AddressBtnRight.TopBtnIsE = false;
                        }
                        else if (MainWindow.MP.MpVM.CloudHandleCount > 0 && MainWindow.MP.MpVM.CloudHandleCount < MainWindow.MP.MpVM.cloudHandleList.Count - 1)
                        {
                            MainWindow.MP.MpVM.AddressBtnLeft.TopBtnIsE = true;
                            MainWindow.MP.MpVM.AddressBtnRight.TopBtnIsE = true;
                        }
                    }
                }
                else
                {
                    // Share, search, recycle and category views have no history navigation, so
                    // both arrows are off whenever DiskType is anything other than cloud.
                    MainWindow.MP.MpVM.AddressBtnLeft.TopBtnIsE = false;
                    MainWindow.MP.MpVM.AddressBtnRight.TopBtnIsE = false;
                }
            }
        }
        /// <summary>
        /// The getter only warns. A null or empty id still gets returned to the caller after the
        /// message box closes.
        /// </summary>
        public static string FileIDNow
        {
            get
            {
                if (_fileIDNow == "" || _fileIDNow == null)
                {
                    MessageBox.Show("当前文件ID有误");
                }
                return _fileIDNow;
            }
            set { _fileIDNow = value; }
        }
        public static string FileNameNow
        {
            get
            {
                if (_fileNameNow == "" || _fileNameNow == null)
                {
                    MessageBox.Show("当前文件ID有误");
                }
                return _fileNameNow;
            }
            set { _fileNameNow = value; }
        }
        /// <summary>
        /// The setter recomputes the back/forward arrows from the list as it is at that moment.
        /// Callers must therefore change cloudHandleList before assigning the index, as
        /// HandleListAdd and ClearHandle do.
        /// </summary>
        public int CloudHandleCount
        {
            get
            {
                return cloudHandleCount;
            }

            set
            {
                cloudHandleCount = value;
                // The arrows are only touched while browsing the cloud disk. In other views they
                // keep the disabled state that the DiskType setter gave them.
                if (DiskType == "cloud")
                {
                    if (cloudHandleList.Count <= 1)
                    {
                        AddressBtnLeft.TopBtnIsE = false;
                        AddressBtnRight.TopBtnIsE = false;
                    }
                    else
                    {
                        // Example with 3 entries: index 0 gives back off and forward on, index 2
                        // gives back on and forward off, index 1 gives both on. An index of -1
                        // with more than one entry matches no branch and leaves the arrows
                        // unchanged.
                        if (CloudHandleCount == 0)
                        {
                            AddressBtnLeft.TopBtnIsE = false;
                            AddressBtnRight.TopBtnIsE = true;
                        }
                        else if (CloudHandleCount == cloudHandleList.Count - 1)
                        {
                            AddressBtnLeft.TopBtnIsE = true;
                            AddressBtnRight.TopBtnIsE = false;
                        }
                        else if (CloudHandleCount > 0 && CloudHandleCount < cloudHandleList.Count - 1)
                        {
                            AddressBtnLeft.TopBtnIsE = true;
                            AddressBtnRight.TopBtnIsE = true;
                        }
                    }
                }
            }
        }
        public int MPLeftBtnLSelectInt
        {
            get
            {
                return mPLeftBtnLSelectInt;
            }
            set
            {
                mPLeftBtnLSelectInt = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MPLeftBtnLSelectInt"));
            }
        }
        /// <summary>
        /// Holds text for the item count of the current page, such as "1000项". It is not the total
        /// across all pages.
        /// </summary>
        public string PageCount
        {
            get { return pageCount; }
            set
            {
                pageCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PageCount"));
            }
        }
        #endregion

        #endregion

        #region 属性只读
        private List<MainLeftBtnModel> leftBtn = new List<MainLeftBtnModel>();
        /// <summary>
        /// Order matters: OpenFolder history replay sets the left list's SelectedIndex to 0 for the
        /// cloud view, and this list puts "全部" at index 0.
        /// </summary>
        public List<MainLeftBtnModel> LeftBtn
        {
            get
            {
                return leftBtn;
            }
            set
            {
                leftBtn = value;
            }
        }
        public MainTopBtnModel BtnUp
        {
            get { return btnUp; }
        }

        public MainTopBtnModel BtnDown
        {
            get { return btnDown; }
        }

        public MainTopBtnModel BtnShare
        {
            get { return btnShare; }
        }

        public MainTopBtnModel BtnDelete
        {
            get { return btnDelete; }
        }

        public MainTopBtnModel BtnCreate
        {
            get { return btnCreate; }
        }

        public MainTopBtnModel BtnBackups
        {
            get { return btnBackups; }
        }

        public MainTopBtnModel BtnMore
        {
            get { return btnMore; }
        }

        public MainTopBtnModel TopBtnRrestore
        {
            get { return topBtnRrestore; }
        }

        public MainTopBtnModel TopBtnDeleteRecycle
        {
            get { return topBtnDeleteRecycle; }
        }

        public MainTopBtnModel AddressBtnLeft
        {
            get { return addressBtnLeft; }
        }

        public MainTopBtnModel AddressBtnRight
        {
            get { return addressBtnRight; }
        }

        public MainTopBtnModel AddressBtnRefresh
        {
            get { return addressBtnRefresh; }
        }

        public MainTopBtnModel AddressBtnMore
        {
            get { return addressBtnMore; }
        }

        public MainTopBtnModel AddressBtnSearch
        {
            get { return addressBtnSearch; }
        }

        public MainTopBtnModel AddressBtnList
        {
            get { return addressBtnList; }
        }

        public MainTopBtnModel AddressBtnBox
        {
            get { return addressBtnBox; }
        }

        /// <summary>
        /// Created on first read. Every other member goes through this getter, so the field is
        /// never read while it is still null, except in ApplyOpenWorkerResult, which runs after a
        /// clear through the getter.
        /// </summary>
        public ObservableCollection<File_Info_Model> ExplorerList
        {
            get
            {
                if (explorerList == null)
                {
                    explorerList = new ObservableCollection<File_Info_Model>();
                }
                return explorerList;
            }
        }

        public ObservableCollection<ShareModel> ShareList
        {
            get { return shareList; }
        }


        public ObservableCollection<File_Info_Model> RecycleList
        {
            get { return recycleList; }
        }
        #endregion

        public Models.ISC isc = new ISC(false);
        public Models.ISC shareisc = new ISC(false);
        public Models.ISC recycleisc = new ISC(false);
        public int sharecheckCount = 0;
        /// <summary>
        /// Raises the change under the name "ShareCheckCount", the string wrapper below, so
        /// bindings to the text update. Reaching 0 disables the three share buttons; a nonzero
        /// count does not enable them here.
        /// </summary>
        public int shareCheckCount
        {
            get { return sharecheckCount; }
            set
            {
                sharecheckCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShareCheckCount"));
                // Both share refreshes and Share_Delete set this to 0, so every share reload
                // leaves the delete and update buttons disabled until the view raises the count
                // again.
                if (value == 0)
                {
                    MainWindow.MP.DeleteShare.IsEnabled = false;
                    MainWindow.MP.DeleteShare_1.IsEnabled = false;
                    MainWindow.MP.UpDateShare_1.IsEnabled = false;
                }
            }
        }
        public string ShareCheckCount
        {
            get
            {
                return shareCheckCount.ToString();
            }
        }
        #region 分类排序
        //正序还是逆序————当一次排序相同时
        private bool nameAscending = true;
        /// <summary>
        /// Each column keeps its own direction flag, and clicking a column flips only its flag.
        /// Example: name (ascending), then date, then name again gives name descending, because the
        /// name flag was already flipped by the first click.
        /// </summary>
        private bool dateAscending = true;
        private bool typeFoldersFirst = true;
        private bool sizeAscending = true;
        #endregion

        #region 左侧栏被点击
        /// <summary>
        /// Maps a left-bar label to a load. Only "全部" and the five categories return a ServeRespone
        /// synchronously. Share and recycle loads report their errors later, through
        /// ApplyOpenWorkerResult. An unknown label does nothing.
        /// </summary>
        public void LeftBtnSelected(string btnName)
        {
            ServeRespone SR=null;
            switch (btnName)
            {
                case "全部":
                    // Opens the cloud root with HandelBool true and handle "Open", so a successful
                    // load pushes the root onto the back/forward history.
                    SR=OpenFolder("0", "我的云盘", "false", "all", true, "Open", "cloud");
                    break;
                case "文档":
                    SR = Classify("document", "文档","document");
                    break;
                case "图片":
                    SR = Classify("image", "图片","image");
                    break;
                case "音乐":
                    SR = Classify("music", "音乐","music");
                    break;
                case "视频":
                    SR = Classify("video", "视频","video");
                    break;
                case "其他":
                    SR = Classify("other", "其他","other");
                    break;
                case "我的分享":
                    MyShareRefresh();
                    break;
                case "分享@我":
                    ShareFmRefresh();
                    break;

                case "回收站":
                    RecycleRefresh();
                    break;
                default:
                    break;
            }
            // SR stays null for the share and recycle branches, and the null check skips them.
            if(SR!=null && SR.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(SR);
            }
        }
        #endregion
        #region 文件详情
        /// <summary>
        /// Turns one service detail response into a DetailsVM. On a non-200 response, only the code
        /// and message are copied and the other fields stay at their defaults. On success, every
        /// listed key is read with the dictionary indexer, which throws KeyNotFoundException if the
        /// entity lacks one.
        /// </summary>
        public DetailsVM ReFileDetails(Models.File_Info_Model FIM)
        {
            ServeRespone SR = MainPageControl.FileDetails(FIM);
            DetailsVM DVM = new DetailsVM();
            if (SR.Status_Code != "200")
            {
                DVM.Status_Code = SR.Status_Code;
                DVM.Message = SR.Message;
                return DVM;
            }
            DVM.Status_Code = "200";
            Dictionary<string, object> Entity = SR.Entity as Dictionary<string, object>;
            DVM.Details_Ico = ServeCloud.Get_Image(Entity["type"].ToString(), Entity["file_ext"].ToString());
            // Folders show their bare name; files get "." plus file_ext. Example: name "report",
            // file_ext "pdf" gives "report.pdf".
            DVM.Details_Name = Entity["name"].ToString() + (Entity["type"].ToString() == "folder" ? "" : "." + Entity["file_ext"].ToString());
            if (Entity["type"].ToString() == "folder")
            {
                DVM.Details_Type = "文件夹";
            }
            else
            {
                // A file_type outside these five leaves Details_Type unassigned. The size line
                // below then takes the "bytes" branch, because only "文件夹" picks folder_size.
                switch (Entity["file_type"].ToString())
                {
                    case "document":
                        DVM.Details_Type = "文档";
                        break;
                    case "image":
                        DVM.Details_Type = "图片";
                        break;
                    case "video":
                        DVM.Details_Type = "视频";
                        break;
                    case "music":
                        DVM.Details_Type = "音乐";
                        break;
                    case "other":
                        DVM.Details_Type = "其他";
                        break;
                    default:
                        break;
                }
            }

            // Convert.ToInt64 returns 0 for a null value and throws for text that is not a number.
            DVM.Details_Size = DVM.Details_Type == "文件夹" ? Convert.ToInt64(Entity["folder_size"]) : Convert.ToInt64(Entity["bytes"]);
            // Any disk_type other than "cloud" is labelled as the backup folder. parent_path_name
            // is appended directly, so it carries its own leading separator when there is one.
            DVM.Details_Address = (Entity["disk_type"].ToString() == "cloud" ? "我的云盘" : "我的云盘/备份文件夹") + Entity["parent_path_name"].ToString();
            DVM.Details_Last_Update_Time = Entity["last_update_date"].ToString();
            DVM.Folder_Details = Entity["folder_count"].ToString() + "个文件夹，" + Entity["folder_file_count"].ToString() + "个文件";
            return DVM;
        }
        #endregion
        public void CreateFolder()
        {
        }

        /// <summary>
        /// Rebuilds the breadcrumb bar for the id about to be shown. "search" and the five category
        /// ids are not real folders, so upload, new folder and drag-drop are switched off for them;
        /// the two roots and real folders switch them back on. searchText is read only for the
        /// search label. Only the last branch calls the service.
        /// </summary>
        public ServeRespone RefreshAddressList(string fileID, string searchText = null)
        {
            // Resets the width tally and both crumb lists, and hides the overflow button.
            // SortAddressItem later reopens these if the new crumbs do not fit.
            PatchWidth = 0;
            AddressList.Clear();
            LeftAddressList.Clear();
            AddressBtnMore.TopBtnIsE = false;
            MorePVis = Visibility.Collapsed;
            ServeRespone SR = null;
            // Every branch starts from the root crumb with id "0". The root view itself shows only
            // this crumb.
            AddressList.Add(new AddressItemModel() { AddressBtnName = "我的云盘", File_ID = "0" });
            if (fileID == "search")
            {
                SR = new ServeRespone();
                SR.Status_Code = "200";
                SR.Message = "";
                SR.Entity = new System.Collections.ArrayList();
                MainWindow.MP.TopBtnUp_Load.IsEnabled = false;
                MainWindow.MP.TopBtnCreateFolder.IsEnabled = false;
                MainWindow.MP.EXTab.AllowDrop = false;

                // The search text is only read here, for the label. The crumb's id comes from
                // FileIDNow, which SearchFile sets to "search" before calling.
                AddressList.Add(new AddressItemModel() { AddressBtnName = "“" + searchText + "”搜索结果", File_ID = FileIDNow });

                SR = new ServeRespone();
                SR.Status_Code = "200";
                return SR;
            }
            else if (fileID == "document" || fileID == "image" || fileID == "music" || fileID == "video" || fileID == "other")
            {
                SR = new ServeRespone();
                SR.Status_Code = "200";
                SR.Message = "";
                SR.Entity = new System.Collections.ArrayList();
                MainWindow.MP.TopBtnUp_Load.IsEnabled = false;
                MainWindow.MP.TopBtnCreateFolder.IsEnabled = false;
                MainWindow.MP.EXTab.AllowDrop = false;

                // Category views show root plus one crumb, named after FileNameNow. For example,
                // "图片" with id "image" comes from Classify("image", "图片", ...).
                AddressList.Add(new AddressItemModel() { AddressBtnName = FileNameNow, File_ID = FileIDNow });

                SR = new ServeRespone();
                SR.Status_Code = "200";
                return SR;
            }
            else if (fileID == "B_0")
            {
                MainWindow.MP.TopBtnUp_Load.IsEnabled = true;
                MainWindow.MP.TopBtnCreateFolder.IsEnabled = true;
                MainWindow.MP.EXTab.AllowDrop = true;

                AddressList.Add(new AddressItemModel() { AddressBtnName = "备份文件夹", File_ID = "B_0" });

                SR = new ServeRespone();
                SR.Status_Code = "200";
                return SR;
            }
            else if (fileID == "0")
            {
                // The root needs no service call. Its only crumb is the one added above.
                MainWindow.MP.TopBtnUp_Load.IsEnabled = true;
                MainWindow.MP.TopBtnCreateFolder.IsEnabled = true;
                MainWindow.MP.EXTab.AllowDrop = true;

                SR = new ServeRespone();
                SR.Status_Code = "200";
                return SR;
            }
            else
            {
                MainWindow.MP.TopBtnUp_Load.IsEnabled = true;
                MainWindow.MP.TopBtnCreateFolder.IsEnabled = true;
                MainWindow.MP.EXTab.AllowDrop = true;

                // Only real folder ids reach the service. A non-200 result returns before any
                // crumbs beyond root are added, and OpenFolder then stops without starting a
                // worker.
                SR = ServeCloud.GetResourceInfo(fileID, "folder", true);
                if (SR.Status_Code != "200")
                {
                    return SR;
                }
                else
                {
                    //修改备份文件夹按钮函数
                    if (SR.Status_Code == "200")
                    {
                        if (fileID != "search")
                        {
                            MainWindow.MP.SearchText.Text = String.Empty;
                        }
                    }
                    if (SR.Status_Code == "200")
                    {
                        // Backup folders get the "备份文件夹" crumb (id "B_0") between root and their
                        // own path.
                        if ((SR.Entity as Dictionary<string, object>)["disk_type"].ToString() == "backup")
                        {
                            AddressList.Add(new AddressItemModel() { AddressBtnName = "备份文件夹", File_ID = "B_0" });
                        }
                        // The two path strings are split on '/' and paired by index, and empty
                        // names are skipped. Example: numbers "/12/34" and names "/A/B" give
                        // ["","12","34"] and ["","A","B"], which adds crumbs A(12) and B(34).
                        string[] F_ID = (SR.Entity as Dictionary<string, object>)["parent_path_number"].ToString().Split('/');
                        string[] F_Name = (SR.Entity as Dictionary<string, object>)["parent_path_name"].ToString().Split('/');
                        for (int i = 0; i < F_ID.Length; i++)
                        {
                            if (F_Name[i] != "")
                            {
                                AddressItemModel AIM = new AddressItemModel() { AddressBtnName = F_Name[i], File_ID = F_ID[i] };
                                AddressList.Add(AIM);
                            }
                        }
                        // The current folder is the last crumb, and only it gets pathHandler. So
                        // SortAddressItem runs only for real-folder views, once this crumb reports
                        // through PathLoadedHandler.
                        AddressItemModel current = new AddressItemModel() { AddressBtnName = FileNameNow, File_ID = FileIDNow };
                        current.pathHandler += new PathLoadedHandler(pathLoaded);
                        AddressList.Add(current);
                    }
                    return SR;
                }
            }
        }
        /// <summary>
        /// Runs when the last crumb raises its path-loaded event. At that point the crumb widths
        /// needed by SortAddressItem are available.
        /// </summary>
        void pathLoaded(object sender, PathLoadedEventArgs e)
        {
            SortAddressItem();
        }
        #region AddressList相关
        /// <summary>
        /// Visibility of the overflow crumb popup. RefreshAddressList collapses it on every
        /// rebuild.
        /// </summary>
        public Visibility MorePVis
        {
            get { return _morePVis; }
            set { _morePVis = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MorePVis")); }
        }
        /// <summary>
        /// Hides crumbs from the left until the rest fit in AddressWidth. Hidden crumbs move into
        /// LeftAddressList, and the overflow button is enabled. Example: AddressWidth 400 and crumb
        /// widths 80, 120 and 150 give 100+350 = 450. The first crumb is hidden, leaving 370, and
        /// the loop stops.
        /// </summary>
        public void SortAddressItem()
        {
            // The starting 100 reserves room for the arrow buttons, so crumbs are hidden earlier
            // than their own widths alone would require.
            PatchWidth = 100;//左右箭头
            foreach (Models.AddressItemModel AIM in AddressList)
            {
                PatchWidth += AIM.PathWidth;
            }
            int i = 0;
            // Uses >=, so a bar that exactly fills AddressWidth still hides one crumb.
            while (PatchWidth >= AddressWidth)
            {
                AddressBtnMore.TopBtnIsE = true;
                PatchWidth -= AddressList[i].PathWidth;
                AddressList[i].IsVis = Visibility.Collapsed;
                // Inserting at index 0 reverses the order. The crumb hidden last, which is the
                // deepest one, ends up first in LeftAddressList.
                LeftAddressList.Insert(0, AddressList[i]);
                i++;
            }
        }
        private ObservableCollection<Models.AddressItemModel> addressList;
        private Visibility _morePVis;
        public ObservableCollection<Models.AddressItemModel> AddressList
        {
            get
            {
                if (addressList == null)
                {
                    addressList = new ObservableCollection<Models.AddressItemModel>();
                }
                return addressList;
            }
            set
            {
                addressList = value;
            }
        }
        private ObservableCollection<Models.AddressItemModel> _leftaddressList;
        public ObservableCollection<Models.AddressItemModel> LeftAddressList
        {
            get
            {
                if (_leftaddressList == null)
                {
                    _leftaddressList = new ObservableCollection<Models.AddressItemModel>();
                }
                return _leftaddressList;
            }
            set
            {
                _leftaddressList = value;
            }
        }
        /// <summary>
        /// The width available to the crumb bar, compared against in SortAddressItem. Nothing in
        /// this class assigns it.
        /// </summary>
        public double AddressWidth { get; set; }
        private double _patchWidth;
        /// <summary>
        /// Running total used by SortAddressItem: 100 for the arrows plus the widths of the crumbs
        /// still visible.
        /// </summary>
        public double PatchWidth
        {
            get { return _patchWidth; }
            set { _patchWidth = value; }
        }
        #endregion

        #region 访问历史记录
        /// <summary>
        /// Keeps only the oldest history entry and points at it (-1 while the history is empty).
        /// The index is set after the trim, so the arrows are computed against what remains.
        /// </summary>
        public void ClearHandle()
        {
            while (CloudHandleList.Count > 1)
            {
                CloudHandleList.RemoveAt(CloudHandleList.Count - 1);
            }
            CloudHandleCount = CloudHandleList.Count - 1;
        }

        /// <summary>
        /// Pushes a visit onto the history. Example when not at the end: with [A,B,C,D] at index 1,
        /// adding E removes C and D, so the list becomes [A,B,E] and the index becomes 2. With an
        /// empty history the index is -1, which equals Count-1, so the first branch runs and the
        /// index becomes 0.
        /// </summary>
        public void HandleListAdd(string File_ID, KeyValuePair<string, string> Handle, string DiskType)
        {
            HandleModel HM = new HandleModel();
            HM.FileID = File_ID;
            HM.Handle = Handle;
            // At the newest entry, forward history is empty, so the entry is appended. The oldest
            // entries are dropped first so the list never exceeds 20.
            if (CloudHandleCount == CloudHandleList.Count - 1)
            {
                while (CloudHandleList.Count >= 20)
                {
                    CloudHandleList.RemoveAt(0);
                }
                CloudHandleList.Add(HM);
            }
            else
            {
                // Starting a new visit after going back drops every entry ahead of the current
                // one. This is the same branching a browser's history uses.
                CloudHandleList.RemoveRange(CloudHandleCount + 1, CloudHandleList.Count - CloudHandleCount - 1);
                CloudHandleList.Add(HM);
            }
            // With the list at 20 entries, the index is already 19 and the new entry took the
            // freed last slot. So the index stays put instead of moving past the end.
            if (CloudHandleCount < 19)
            {
                CloudHandleCount++;
            }
            else
            {
                // Self-assignment that reruns the setter. The list has just changed, so the arrows
                // are recomputed even though the index is the same.
                CloudHandleCount = CloudHandleCount;
            }
        }
        //Reflash 刷新，即访问原访问过的文件夹
        public void HandleBtnClick(string direction)
        {
            // startIndex keeps the index at the time of the click; it is captured once, on the
            // first pass.
            int startIndex = 0;
            bool firstPass = true;
            while (true)
            {
                List<HandleModel> CHL = null;
                //修改HandleCount
                int step = 0;//-1左+1右
                // Any direction other than "left" moves forward.
                if (direction == "left")
                {
                    step = -1;
                }
                else
                {
                    step = 1;
                }
                int i = 0;
                CHL = CloudHandleList;
                if (firstPass)
                {
                    startIndex = CloudHandleCount;
                    firstPass = false;
                }
                // The setter moves the index first and updates the arrows, then the entry at the
                // new index is replayed.
                CloudHandleCount = CloudHandleCount + step;

                i = CloudHandleCount;
                //按照不同种类打开文件
                //修改当前位置为目标位置
                //重新执行打开
                HandleModel entry = CHL[i];
                // Entry keys come from the Handle argument passed to HandleListAdd. OpenFolder
                // passes its own Handle string, such as "Open". Keys other than "Search" and
                // "Open" do nothing.
                switch (entry.Handle.Key.ToString())
                {
                    // For search entries, FileID holds the search text. HandelBool false makes the
                    // replay leave the history unchanged.
                    case "Search":
                        // The search box is cleared before being set, so the Text change fires
                        // even when the old and new text are equal.
                        MainWindow.MP.SearchText.Text = String.Empty;
                        MainWindow.MP.SearchText.Text = entry.FileID;
                        ServeRespone SR = SearchFile(entry.FileID, false);
                        if (SR.Status_Code != "200")
                        {
                            ServeCloud.ExceptionMessage(SR);
                        }
                        break;
                    case "Open":
                        // The cloud view keeps the "全部" left item selected. Every other disk type
                        // clears the left selection with -1. DiskType here is the current static
                        // value, because history entries do not store one.
                        if (DiskType == "cloud")
                        {
                            if(MainWindow.MP.MPLeftBtnL.SelectedIndex!=0)
                            {
                                MainWindow.MP.MPLeftBtnL.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            MainWindow.MP.MPLeftBtnL.SelectedIndex = -1;
                        }
                        // HandelBool false, so reopening a history entry does not add a new one.
                        ServeRespone SR1 = OpenFolder(entry.FileID, entry.Handle.Value, "false", "all", false, null, DiskType);
                        if (SR1.Status_Code != "200")
                        {
                            ServeCloud.ExceptionMessage(SR1);
                            // Back at the starting entry and it fails too: stop there.
                            if (i == startIndex)
                            {
                                break;
                            }
                            // When the failing entry is the last one, the index is set to one
                            // before the start, so the continue steps back onto the starting entry
                            // and reopens it. Example: starting at 3 of 5 and going right, entry 4
                            // fails; the index becomes 2, then 3. Going left, a failing first
                            // entry sets it to one after the start in the same way.
                            if (i == CHL.Count - 1)
                            {
                                CloudHandleCount = startIndex - 1;
                            }
                            else if (i == 0)
                            {
                                CloudHandleCount = startIndex + 1;
                            }
                            // A failing entry in the middle is skipped. Example: starting at 1 of
                            // 5 and going right, entry 2 fails; the index stays at 2, and the next
                            // pass steps to 3.
                            continue;
                        }
                        break;
                    default:
                        break;
                }
                // Ends the loop after a successful open, a search, or an unknown key. Only a
                // failed "Open" that is not back at the start loops again.
                break;
            }
        }
        #endregion

        #region 右侧栏操作
        /// <summary>
        /// Needs a working connection first. The dialog then receives new File_Info_Model objects
        /// built from the selection, so edits in the dialog do not touch the listed items.
        /// </summary>
        public void Share_Run(string type, List<File_Info_Model> ShareFileList)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            List<File_Info_Model> IsChecksTemp = new List<File_Info_Model>();
            foreach (File_Info_Model FIM in ShareFileList)
            {
                File_Info_Model copy = new File_Info_Model();
                copy.File_ID = FIM.File_ID;
                copy.File_Name = FIM.File_Name;
                copy.File_Size = FIM.File_Size;
                copy.Type = FIM.Type;
                if (copy.Type != "folder")
                {
                    copy.File_Size_Display = FIM.File_Size_Display;
                }
                else
                {
                    // Folders show "- -" in the share dialog instead of a size.
                    copy.File_Size_Display = "- -";
                }
                copy.Last_Alter_Time = FIM.Last_Alter_Time;
                copy.Disk_Type = FIM.Disk_Type;
                copy.IsLock = FIM.IsLock;
                copy.DisplayIco = FIM.DisplayIco;
                IsChecksTemp.Add(copy);
            }
            // ShowDialog blocks until the share dialog closes.
            Create_Share CS = new Create_Share(IsChecksTemp, type);
            CS.ShowDialog();
        }
        #endregion
        #region 我的分享，分享列表
        /// <summary>
        /// Backs ShareList. It is shared by "我的分享" and "分享@我"; each refresh clears it before
        /// filling it.
        /// </summary>
        ObservableCollection<ShareModel> shareList = new ObservableCollection<ShareModel>();
        #endregion

        /// <summary>
        /// Removes shares on the service first. The local list is only changed on a 200 response;
        /// any other response leaves the list unchanged and shows the error.
        /// </summary>
        public void Share_Delete(List<Models.ShareModel> LSM)
        {
            ServeRespone SR = MainPageControl.DeleteShareList(LSM);
            if (SR.Status_Code == "200")
            {
                foreach (ShareModel SM in LSM)
                {
                    shareList.Remove(SM);
                    shareCheckCount = 0;
                }
            }
            else
            {
                ServeCloud.ExceptionMessage(SR);
            }
        }

        #region 历史记录
        /// <summary>
        /// The History window only opens when the service call succeeds. Otherwise the failed
        /// response is returned for the caller to report.
        /// </summary>
        public ServeRespone History(string File_ID)
        {
            ObservableCollection<File_Info_Model> rFilInfList = new ObservableCollection<File_Info_Model>();
            ServeRespone RF = Controls.MainPageControl.GetHistoryFileList(rFilInfList, File_ID);
            if (RF.Status_Code != "200")
            {
                return RF;
            }
            History H = new History(rFilInfList);
            H.ShowDialog();
            return RF;
        }
        #endregion
        //文件排序_按列
        public void SortEx(string columnName)
        {
            IEnumerable<File_Info_Model> temp = null;
            List<File_Info_Model> tempEx = new List<File_Info_Model>();
            // Folders always come first for name, date and size, in both directions. Only the
            // order inside the folder group and inside the file group flips. LINQ orderby is
            // stable, so ties keep their load order.
            switch (columnName)
            {
                case "文件名":
                    if (nameAscending)
                    {
                        // Uses the default string comparer, which is culture-sensitive.
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               orderby objDic.File_Name
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type != "folder"
                               orderby objDic.File_Name
                               select objDic;
                        tempEx.AddRange(temp);
                        nameAscending = false;
                    }
                    else
                    {
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               orderby objDic.File_Name descending
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type != "folder"
                               orderby objDic.File_Name descending
                               select objDic;
                        tempEx.AddRange(temp);
                        nameAscending = true;
                    }
                    break;
                case "修改日期":
                    if (dateAscending)
                    {
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               orderby Convert.ToDateTime(objDic.Last_Alter_Time)
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type != "folder"
                               orderby Convert.ToDateTime(objDic.Last_Alter_Time)
                               select objDic;
                        tempEx.AddRange(temp);
                        dateAscending = false;
                    }
                    else
                    {
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               orderby Convert.ToDateTime(objDic.Last_Alter_Time) descending
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type != "folder"
                               orderby Convert.ToDateTime(objDic.Last_Alter_Time) descending
                               select objDic;
                        tempEx.AddRange(temp);
                        dateAscending = true;
                    }
                    break;
                case "类型":
                    // Groups by type in a fixed order: folder, document, image, video, music,
                    // other. The second click reverses the group order and puts folders last.
                    // Inside each group, items keep their load order.
                    if (typeFoldersFirst)
                    {
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "document"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "image"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "video"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "music"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "other"
                               select objDic;
                        tempEx.AddRange(temp);
                        typeFoldersFirst = false;
                    }
                    else
                    {
                        temp = from objDic in _explorerList
                               where objDic.Type == "other"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "music"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "video"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "image"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "document"
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               select objDic;
                        tempEx.AddRange(temp);
                        typeFoldersFirst = true;
                    }
                    break;
                case "大小":
                    if (sizeAscending)
                    {
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               orderby objDic.File_Size
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type != "folder"
                               orderby objDic.File_Size
                               select objDic;
                        tempEx.AddRange(temp);
                        sizeAscending = false;
                    }
                    else
                    {
                        temp = from objDic in _explorerList
                               where objDic.Type == "folder"
                               orderby objDic.File_Size descending
                               select objDic;
                        tempEx.AddRange(temp);
                        temp = from objDic in _explorerList
                               where objDic.Type != "folder"
                               orderby objDic.File_Size descending
                               select objDic;
                        tempEx.AddRange(temp);
                        sizeAscending = true;
                    }
                    break;
                default:
                    return;
            }
            // The displayed list is rebuilt from tempEx. An unknown column returns earlier and
            // leaves it untouched.
            ExplorerList.Clear();
            foreach (File_Info_Model FIM in tempEx)
            {
                ExplorerList.Add(FIM);
            }
        }
        #endregion

        #region Commands定义区
        /// <summary>
        /// Static, so every MainPageVM and every view shares one selection. Clearing it raises
        /// Reset, which disables download, share and delete.
        /// </summary>
        public static ObservableCollection<File_Info_Model> IsChecks = new ObservableCollection<File_Info_Model>();

        public MainPageVM()
        {
            // Each new instance adds its own handler to the shared IsChecks. With several
            // instances, every handler runs for each change.
            IsChecks.CollectionChanged += IsChecks_CollectionChanged;
            #region 绑定属性赋值
            // The numbers after the label and key are passed to MainLeftBtnModel unchanged. The
            // order of these nine entries is the index order of the left bar.
            LeftBtn.Add(new MainLeftBtnModel(Geometry.Parse(Resources.MainPagLeftIco_全部文件), "全部", "0", 18, 15));
            LeftBtn.Add(new MainLeftBtnModel(null, "文档", "document", 10, 10));
            LeftBtn.Add(new MainLeftBtnModel(null, "图片", "image", 10, 10));
            LeftBtn.Add(new MainLeftBtnModel(null, "音乐", "music", 10, 10));
            LeftBtn.Add(new MainLeftBtnModel(null, "视频", "video", 10, 10));
            LeftBtn.Add(new MainLeftBtnModel(null, "其他", "other", 10, 10));
            LeftBtn.Add(new MainLeftBtnModel(Geometry.Parse(Resources.MainPagLeftIco_分享), "我的分享", "分享", 15, 15));
            LeftBtn.Add(new MainLeftBtnModel(Geometry.Parse(Resources.MainLeft_分享给我), "分享@我", "与我", 15, 15));
            LeftBtn.Add(new MainLeftBtnModel(Geometry.Parse(Resources.MainTopBtn_删除), "回收站", "recycle", 18, 17));


            btnUp = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_上传), "上传", true, 15, 15);
            // Download, share and delete start disabled, and IsChecks_CollectionChanged enables
            // them once something is checked.
            btnDown = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_下载), "下载", false, 15, 15);
            btnShare = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_分享), "分享", false, 15, 15);
            btnDelete = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_删除), "删除", false, 15, 15);
            btnCreate = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_新建文件夹), "新建文件夹", true, 15, 18);
            btnBackups = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_备份设置), "备份设置", true, 10, 10);
            btnMore = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_更多), "更多操作", true, 13, 13);
            topBtnRrestore = new MainTopBtnModel(null, "还原", false, 15, 15);
            topBtnDeleteRecycle = new MainTopBtnModel(Geometry.Parse(Resources.MainTopBtn_彻底删除), "彻底删除", false, 15, 15);


            addressBtnLeft = new MainTopBtnModel(Geometry.Parse(Resources.MainAddressBtn_后退), null, true, 10, 10);
            addressBtnRight = new MainTopBtnModel(Geometry.Parse(Resources.MainAddressBtn_前进), null, true, 10, 10);
            addressBtnRefresh = new MainTopBtnModel(Geometry.Parse(Resources.MainAddressBtn_刷新), null, true, 10, 10);

            addressBtnSearch = new MainTopBtnModel(Geometry.Parse(Resources.MainAddressBtn_搜索), null, true, 10, 10);
            addressBtnList = new MainTopBtnModel(Geometry.Parse(Resources.MainAddressBtn_列表), null, true, 10, 10);
            addressBtnBox = new MainTopBtnModel(Geometry.Parse(Resources.MainAddressBtn_缩略图), null, true, 10, 10);

            // The overflow crumb button starts disabled. SortAddressItem enables it when crumbs
            // have to be hidden.
            addressBtnMore = new MainTopBtnModel(Geometry.Parse(Resources.MainAddressBtn_更多地址栏), null, false, 10, 10);
            #endregion
        }
        /// <summary>
        /// Recomputes download, share and delete from the whole selection after each change. A
        /// checked "B_0" item disables all three. A locked item disables download and share only.
        /// </summary>
        private void IsChecks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    BtnDown.TopBtnIsE = true;
                    BtnShare.TopBtnIsE = true;
                    BtnDelete.TopBtnIsE = true;
                    // The scan stops at the first "B_0" or locked item, whichever comes first. A
                    // locked item listed before a "B_0" therefore leaves delete enabled.
                    foreach (File_Info_Model FIM in IsChecks)
                    {
                        if (FIM.File_ID == "B_0")
                        {
                            BtnDown.TopBtnIsE = false;
                            BtnShare.TopBtnIsE = false;
                            BtnDelete.TopBtnIsE = false;
                            break;
                        }
                        if (FIM.IsLock == true)
                        {
                            BtnDown.TopBtnIsE = false;
                            BtnShare.TopBtnIsE = false;
                            break;
                        }
                    }
                    break;
                // Each pass resets all three to enabled before testing, so the outcome matches the
                // Add scan: it depends only on the first matching item.
                case NotifyCollectionChangedAction.Remove:
                    if (IsChecks.Count > 0)
                    {
                        foreach (File_Info_Model FIM in IsChecks)
                        {
                            BtnDown.TopBtnIsE = true;
                            BtnShare.TopBtnIsE = true;
                            BtnDelete.TopBtnIsE = true;
                            if (FIM.File_ID == "B_0")
                            {
                                BtnDown.TopBtnIsE = false;
                                BtnShare.TopBtnIsE = false;
                                BtnDelete.TopBtnIsE = false;
                                break;
                            }
                            if (FIM.IsLock == true)
                            {
                                BtnDown.TopBtnIsE = false;
                                BtnShare.TopBtnIsE = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With nothing checked, all three are disabled and isc.IsChecked is
                        // cleared.
                        BtnDown.TopBtnIsE = false;
                        BtnShare.TopBtnIsE = false;
                        BtnDelete.TopBtnIsE = false;
                        isc.IsChecked = false;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                // Clear on the collection raises Reset. The load methods rely on this to disable
                // the selection buttons when they clear IsChecks.
                case NotifyCollectionChangedAction.Reset:
                    BtnDown.TopBtnIsE = false;
                    BtnShare.TopBtnIsE = false;
                    BtnDelete.TopBtnIsE = false;
                    isc.IsChecked = false;
                    break;
                default:
                    break;
            }
        }
        MyCommand _openCommand;
        public MyCommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {
                    // Created once, on first read. CanExecute ignores the command parameter and
                    // calls IsAllowOpen.
                    _openCommand = new MyCommand(o => OpenClick(o), o => IsAllowOpen(new object()));
                }
                return _openCommand;
            }
        }
        /// <summary>
        /// Opens the single checked item. A folder opens in place and adds a history entry. A file
        /// is previewed by type, or offered for download when the service reports it cannot be
        /// previewed.
        /// </summary>
        private void OpenClick(object obj)
        {
            if (!WindowAPIServe.PingIp())
            {
                MessageBox.Show("网络链接出错");
                return;
            }
            #region 打开文件夹或预览
            try
            {
                // If nothing is checked, indexing throws. The outer catch turns that into the
                // "目标文件不存在！" message.
                File_Info_Model FIM = IsChecks[0];
                if (FIM.Type == "folder")
                {
                    // Uses the item's own Disk_Type, so opening a backup folder passes "backup",
                    // which the DiskType setter stores as "cloud".
                    ServeRespone SR = OpenFolder(FIM.File_ID, FIM.File_Name, "false", "all", true, "Open", FIM.Disk_Type);
                    if (SR.Status_Code != "200")
                    {
                        ServeCloud.ExceptionMessage(SR);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        // Any exception from the preview lookup or from opening a viewer lands in
                        // the inner catch and shows the same message.
                        PreViewModel PVM =ServeCloud.Get_PreView_Uril(FIM);
                        if (PVM.IsPreView)
                        {
                            if (PVM.Status_code == "200")
                            {
                                if (FIM.Type == "image")
                                {
                                    // The image viewer gets every image in the current displayed
                                    // list, in display order, plus the position of the clicked
                                    // image in that list.
                                    List<File_Info_Model> IfList = new List<File_Info_Model>();
                                    foreach (File_Info_Model FIMTemp in MainWindow.MP.MpVM.ExplorerList)
                                    {
                                        if (FIMTemp.Type == "image")
                                        {
                                            IfList.Add(FIMTemp);
                                        }
                                    }
                                    imp = new ImagePreview(IfList, FIM.ThisIndex(IfList));
                                    imp.Show();
                                }
                                else if (FIM.Type == "video" || FIM.Type == "music")
                                {
                                    // Only these three extensions, compared ignoring case, go
                                    // through the transcode-status check. Every other video or
                                    // music file plays straight from the preview URL.
                                    if (FIM.File_Ext.Equals("3gptest", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("avitest", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("movtest", StringComparison.OrdinalIgnoreCase))
                                    {
                                        switch (FIM.Transcode_Status)
                                        {
                                            // The "wait" status asks before requesting a
                                            // transcode. It does not play anything; the user has
                                            // to open the file again afterwards.
                                            case "wait":
                                                if (MessageBox.Show("当前格式不支持播放，是否转码[105]", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                                {
                                                    ServeRespone SR = ServeCloud.VideoTranstate(FIM.File_ID);
                                                    if (SR.Status_Code != "200")
                                                    {
                                                        ServeCloud.ExceptionMessage(SR);
                                                    }
                                                }
                                                break;
                                            case "progess":
                                                MessageBox.Show("视频正在转码，请稍等");
                                                break;
                                            case "success":
                                                vmp = new VideoPlayer(PVM.Url);
                                                vmp.Show();
                                                break;
                                            case "fail":
                                                MessageBox.Show("转码失败，无法播放");
                                                break;
                                            case "none":
                                                vmp = new VideoPlayer(PVM.Url);
                                                vmp.Show();
                                                break;
                                            case "notran":
                                                vmp = new VideoPlayer(PVM.Url);
                                                vmp.Show();
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        vmp = new VideoPlayer(PVM.Url);
                                        vmp.Show();
                                    }
                                }
                                else if (FIM.Type == "document" || FIM.Type == "other")
                                {
                                    // Only absolute http or https URLs are handed to
                                    // Process.Start. Any other preview URL is dropped without a
                                    // message.
                                    if (Uri.TryCreate(PVM.Url, UriKind.Absolute, out Uri previewUri) && (previewUri.Scheme == Uri.UriSchemeHttp || previewUri.Scheme == Uri.UriSchemeHttps))
                                    {
                                        System.Diagnostics.Process.Start(previewUri.AbsoluteUri);
                                    }
                                }
                            }
                            else
                            {
                                ServeRespone SR = new ServeRespone();
                                SR.Status_Code = PVM.Status_code;
                                SR.Message = PVM.Message;
                                ServeCloud.ExceptionMessage(SR);
                            }
                        }
                        else
                        {
                            // When the service reports no preview, the user is asked whether to
                            // download the file and view it locally instead.
                            if (MessageBox.Show("暂不支持此类文件，是否下载后查看？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                MainPage.LoadOpen(FIM);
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
            #endregion
        }
        /// <summary>
        /// Holds the last image and video windows opened, so a later open replaces the reference.
        /// </summary>
        public ImagePreview imp;
        public VideoPlayer vmp;
        public BackgroundWorker OpenWorker = null;
        /// <summary>
        /// Open is allowed only for exactly one checked item while no load is pending. OpenWorker
        /// is non-null from the start of a load until its result is applied.
        /// </summary>
        private bool IsAllowOpen(object obj)
        {
            if (IsChecks.Count != 1 || OpenWorker != null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 菊花转动
        /// </summary>
        private System.Windows.Visibility _loadingVis = Visibility.Collapsed;
        /// <summary>
        /// Loading indicator. Each worker sets it to visible from its own thread;
        /// ApplyOpenWorkerResult collapses it only for the newest result.
        /// </summary>
        public System.Windows.Visibility loadingVis
        { get { return _loadingVis; } set { _loadingVis = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("loadingVis")); } }
        #region 加载页面Async
        /// <summary>
        /// Runs when a worker finishes. BackgroundWorker raises this event on the thread that
        /// started the worker.
        /// </summary>
        private void OpenWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ApplyOpenWorkerResult(e.Result as ServeRespone);
        }
        /// <summary>
        /// Drops any result whose stamped priority is below the current static AsynPriority.
        /// Example: opening A (priority 5) and then B (6) means A's late result is ignored and B's
        /// is applied. A dropped result leaves OpenWorker and loadingVis alone.
        /// </summary>
        private void ApplyOpenWorkerResult(ServeRespone sr)
        {
            if (sr.AsynParameter.AsynPriority < AsynPriority)
                return;
            // Clearing OpenWorker here lets IsAllowOpen enable the open command again.
            OpenWorker = null;
            loadingVis = Visibility.Collapsed;
            if (sr.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(sr);
            }
            else
            {
                switch (sr.AsynParameter.AsynMessage)
                {
                    case AsynMessage.OpenFolder:
                        // File loads carry a KeyValuePair whose Key is the total count across all
                        // pages and whose Value is this page's items. The total feeds the page
                        // buttons.
                        long totalnumber = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Key;
                        GetPageList(totalnumber, sr.AsynParameter);
                        ExplorerList.Clear();
                        _explorerList.Clear();
                        List<File_Info_Model> EntityL = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Value;
                        // Image URLs are fetched on a background task. The items are added to the
                        // list right away, and their DisplayIco values change later.
                        CacheImg(EntityL);
                        foreach (File_Info_Model FIM in EntityL)
                        {
                            ExplorerList.Add(FIM);
                        }
                        foreach (File_Info_Model FIM in EntityL)
                        {
                            _explorerList.Add(FIM);
                        }
                        // Counts only this page. Example: a total of 2500 with Limit 1000 shows
                        // "1000项" on page 0.
                        PageCount = (explorerList.Count) + "项";
                        break;
                    case AsynMessage.Classify:
                        totalnumber = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Key;
                        GetPageList(totalnumber, sr.AsynParameter);
                        ExplorerList.Clear();
                        _explorerList.Clear();
                        List<File_Info_Model> CateL = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Value;
                        CacheImg(CateL);
                        foreach (File_Info_Model FIM in CateL)
                        {
                            ExplorerList.Add(FIM);
                        }
                        foreach (File_Info_Model FIM in CateL)
                        {
                            _explorerList.Add(FIM);
                        }
                        PageCount = (explorerList.Count) + "项";
                        break;
                    case AsynMessage.Search:
                        totalnumber = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Key;
                        GetPageList(totalnumber, sr.AsynParameter);
                        ExplorerList.Clear();
                        _explorerList.Clear();
                        List<File_Info_Model> SearchL = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Value;
                        CacheImg(SearchL);
                        foreach (File_Info_Model FIM in SearchL)
                        {
                            ExplorerList.Add(FIM);
                        }
                        foreach (File_Info_Model FIM in SearchL)
                        {
                            _explorerList.Add(FIM);
                        }
                        PageCount = (explorerList.Count) + "项";
                        // An empty search opens a hint popup under the search box, and a one-shot
                        // timer closes it again.
                        if (SearchL.Count == 0)
                        {
                            MainWindow.MP.SeachTool.PlacementTarget = MainWindow.MP.SearchText;
                            MainWindow.MP.SeachTool.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                            MainWindow.MP.SeachTool.IsOpen = true;
                            MainWindow.MP.SeachTB.Text = "未搜索到内容";
                            // System.Timers.Timer raises Elapsed on a pool thread, so closing the
                            // popup goes through the application dispatcher. Calling Stop inside
                            // the handler makes it fire only once.
                            System.Timers.Timer tim = new System.Timers.Timer(2000);
                            tim.Elapsed += (s, args) =>
                            {
                                try
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.MP.SeachTool.IsOpen = false));
                                }
                                catch (Exception)
                                {
                                }
                                tim.Stop();
                            };
                            tim.Start();
                        }
                        break;
                    case AsynMessage.MyShare:
                        totalnumber = ((KeyValuePair<long, List<ShareModel>>)sr.Entity).Key;
                        GetPageList(totalnumber, sr.AsynParameter);
                        ShareList.Clear();
                        List<ShareModel> MyShareL = ((KeyValuePair<long, List<ShareModel>>)sr.Entity).Value;
                        foreach (ShareModel SM in MyShareL)
                        {
                            shareList.Add(SM);
                        }
                        // A new page of shares starts with nothing checked, which also disables
                        // the share buttons.
                        shareCheckCount = 0;
                        PageCount = (shareList.Count) + "项";
                        break;
                    case AsynMessage.ShareFm:
                        totalnumber = ((KeyValuePair<long, List<ShareModel>>)sr.Entity).Key;
                        GetPageList(totalnumber, sr.AsynParameter);
                        ShareList.Clear();
                        List<ShareModel> ShareRL = ((KeyValuePair<long, List<ShareModel>>)sr.Entity).Value;
                        foreach (ShareModel SM in ShareRL)
                        {
                            shareList.Add(SM);
                        }
                        shareCheckCount = 0;
                        PageCount = (shareList.Count) + "项";
                        break;
                    case AsynMessage.Recycle:
                        totalnumber = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Key;
                        GetPageList(totalnumber, sr.AsynParameter);
                        RecycleList.Clear();
                        List<File_Info_Model> RecycleL = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Value;
                        foreach (File_Info_Model FIM in RecycleL)
                        {
                            // Recycle items are tagged "recycle" whatever the service sent, so
                            // later actions on them treat them as recycle-bin entries.
                            FIM.Disk_Type = "recycle";
                            RecycleList.Add(FIM);
                        }
                        PageCount = (recycleList.Count) + "项";
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Starts a task that fetches image URLs in batches of 28, for unlocked images with jpg,
        /// jpeg, gif, png or webp extensions compared in lower case. Example: 60 such images give
        /// three service calls, with 28, 28 and 4 items.
        /// </summary>
        public void CacheImg(List<File_Info_Model> LFIM)
        {
            Task CacheMethod = new Task(new Action(() =>
            {
                List<File_Info_Model> LFIMC = new List<File_Info_Model>();
                foreach (File_Info_Model FIM in LFIM)
                {
                    if (FIM.Type == "image" && !FIM.IsLock && (FIM.File_Ext.ToLower() == "jpg" || FIM.File_Ext.ToLower() == "jpeg" || FIM.File_Ext.ToLower() == "gif" || FIM.File_Ext.ToLower() == "png" || FIM.File_Ext.ToLower() == "webp"))
                    {
                        LFIMC.Add(FIM);
                    }
                }
                // The outer loop has no increment; the inner loop moves i. The loop ends once i
                // reaches the count.
                for (int i = 0; i < LFIMC.Count;)
                {
                    List<File_Info_Model> LFIMT = new List<File_Info_Model>();
                    for (int j = 0; j < 28; j++)
                    {
                        if (i < LFIMC.Count)
                        {
                            LFIMT.Add(LFIMC[i]);
                            i++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // A non-200 batch is skipped without a message, and its images keep their
                    // previous icons.
                    ServeRespone SR = LoadPageControl.Get_Down_Load_Url(LFIMT);
                    if (SR.Status_Code == "200")
                    {
                        Dictionary<string, object> dic = SR.Entity as Dictionary<string, object>;
                        // Each batch's reply is checked against every selected image, not just
                        // that batch. Images from other batches are only updated if their ids
                        // appear in this reply.
                        foreach (File_Info_Model FIM in LFIMC)
                        {
                            if (dic.ContainsKey(FIM.File_ID))
                            {
                                // The fixed host prefix in the returned URL is replaced with the
                                // configured resize address before the URL is used as the icon.
                                FIM.DisplayIco = dic[FIM.File_ID].ToString().Replace("https://filestore.example", Resources.ImgResizeUrl);
                            }
                        }
                    }
                    if (i >= LFIMC.Count)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }));
            CacheMethod.Start();
        }
        public void GetImgCache(List<File_Info_Model> LFIM, CancellationToken token)
        {
        }
        #endregion
        #region 打开文件夹
        /// <summary>
        /// 打开文件夹，刷新列表
        /// </summary>
        public ServeRespone OpenFolder(string File_ID, string File_Name, string isrec, string _Type, bool HandelBool, string Handle, string DiskType, int PageNumber = 0)
        {
            // Interlocked.Increment gives this load a higher priority than any earlier one.
            // Reading the field again on the next line can pick up a later increment if another
            // load starts at the same moment.
            Interlocked.Increment(ref AsynPriority);
            OpenFolderParameter parameter = new OpenFolderParameter();
            parameter.AsynPriority = AsynPriority;
            parameter.AsynMessage = AsynMessage.OpenFolder;
            parameter.PageNumber = PageNumber;

            // The display list, load-order copy and selection are cleared before anything else, so
            // the old items disappear at once even if the address bar step fails.
            ExplorerList.Clear();
            _explorerList.Clear();
            IsChecks.Clear();
            FileIDNow = File_ID;
            FileNameNow = File_Name;
            // The setter recomputes the back/forward arrows for the new disk type.
            MainPageVM.DiskType = DiskType;
            // The address bar is rebuilt synchronously, and for a real folder that includes a
            // service call. On failure the method returns before starting a worker, leaving the
            // list empty; an earlier load's result is now stale and dropped, so its worker and
            // spinner are cleared here.
            ServeRespone SR = RefreshAddressList(FileIDNow, DiskType);
            PageCount = 0 + "项";
            if (SR.Status_Code != "200")
            {
                OpenWorker = null;
                loadingVis = Visibility.Collapsed;
                return SR;
            }
            // The old worker is only flagged for cancellation. The worker bodies never read
            // CancellationPending, so the old worker still completes, and ApplyOpenWorkerResult
            // discards its result by priority.
            if (OpenWorker != null && OpenWorker.IsBusy)
            {
                OpenWorker.CancelAsync();
                OpenWorker.Dispose();
            }
            OpenWorker = new BackgroundWorker();
            OpenWorker.WorkerSupportsCancellation = true;
            OpenWorker.DoWork += OpenFolderWorker;
            OpenWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;

            parameter.File_ID = File_ID;
            parameter.File_Name = File_Name;
            parameter.isrec = isrec;
            parameter._Type = _Type;
            parameter.HandelBool = HandelBool;
            parameter.Handle = Handle;
            parameter.DiskType = DiskType;

            // Every value the worker and PageBtnClick need is copied into parameter, which is
            // stored in the page buttons so a page click can repeat this exact load.
            OpenWorker.RunWorkerAsync(parameter);

            return SR;
        }
        private void OpenFolderWorker(object sender, DoWorkEventArgs e)
        {
            // Set from the worker thread at the start of each load; it is cleared in
            // ApplyOpenWorkerResult only for the current result.
            loadingVis = Visibility.Visible;
            OpenFolderParameter parameter = (OpenFolderParameter)e.Argument;
            // The offset is the page number times Limit, passed as text. Example: page 2 with
            // Limit 1000 gives "2000".
            ServeRespone SR = AsynOpenFolder(parameter.HandelBool, parameter.Handle, parameter.File_ID, parameter.isrec, parameter._Type, parameter.DiskType, (parameter.PageNumber * Limit) + "");
            SR.AsynParameter = parameter;
            e.Result = SR;
        }
        /// <summary>
        /// Runs on the worker thread. On success with HandelBool set, it records the visit using
        /// the static FileIDNow and FileNameNow, which hold whatever id and name were last
        /// assigned.
        /// </summary>
        public ServeRespone AsynOpenFolder(bool HandelBool, string Handle, string File_ID, string isrec, string Type, string DiskType, string Offset)
        {
            File_Info_Model FIM = new File_Info_Model();
            FIM.File_ID = File_ID;
            ServeRespone SR = ServeCloud.Get_File_Info(FIM, null, isrec, DiskType, Type, Offset, Limit + "");
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            // Failures return before this point, so only folders that loaded are added to history.
            if (HandelBool)
            {
                HandleListAdd(FileIDNow, new KeyValuePair<string, string>(Handle, FileNameNow), DiskType);
            }
            return SR;
        }
        #endregion

        #region 业务分类
        /// <summary>
        /// Loads one category. The flow is the same as OpenFolder's, but it keeps no history and
        /// does not set OpenWorker to null on failure.
        /// </summary>
        public ServeRespone Classify(string File_ID, string File_Name, string _Type, int PageNumber = 0)
        {
            Interlocked.Increment(ref AsynPriority);
            ClassifyParameter parameter = new ClassifyParameter();
            parameter.AsynPriority = AsynPriority;
            parameter.AsynMessage = AsynMessage.Classify;
            parameter.PageNumber = PageNumber;

            ExplorerList.Clear();
            _explorerList.Clear();
            IsChecks.Clear();
            FileIDNow = File_ID;
            FileNameNow = File_Name;
            // Assigns the current value back to itself, which reruns the setter and so recomputes
            // the back/forward arrows.
            DiskType = DiskType;
            // The current DiskType ends up in the search-text slot, which RefreshAddressList only
            // reads for "search". For a category id, the method makes no service call.
            ServeRespone SR = RefreshAddressList(FileIDNow, DiskType);
            PageCount = 0 + "项";
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            if (OpenWorker != null && OpenWorker.IsBusy)
            {
                OpenWorker.CancelAsync();
                OpenWorker.Dispose();
            }
            OpenWorker = new BackgroundWorker();
            OpenWorker.WorkerSupportsCancellation = true;
            OpenWorker.DoWork += OpenClassifyWorker;
            OpenWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;

            parameter.File_ID = File_ID;
            parameter.File_Name = File_Name;
            parameter._Type = _Type;

            OpenWorker.RunWorkerAsync(parameter);

            return SR;
        }
        private void OpenClassifyWorker(object sender, DoWorkEventArgs e)
        {
            loadingVis = Visibility.Visible;
            ClassifyParameter parameter = (ClassifyParameter)e.Argument;
            // The category type, offset and Limit go to the service as strings.
            ServeRespone SR = MainPageControl.GetCategoryList(parameter._Type, (parameter.PageNumber * Limit) + "", Limit + "");
            SR.AsynParameter = parameter;
            e.Result = SR;
        }
        #endregion
        #region 搜索
        /// <summary>
        /// Search pages always run from the root. FileIDNow becomes "search", which makes
        /// RefreshAddressList show a results crumb and disable upload, new folder and drop.
        /// </summary>
        public ServeRespone SearchFile(string SearchStr, bool HandelBool, int PageNumber = 0)
        {
            Interlocked.Increment(ref AsynPriority);
            SearchFileParameter parameter = new SearchFileParameter();
            parameter.AsynPriority = AsynPriority;
            parameter.AsynMessage = AsynMessage.Search;
            parameter.PageNumber = PageNumber;
            // Clears the left-bar selection, because a search belongs to none of its entries.
            MainWindow.MP.MPLeftBtnL.SelectedIndex = -1;
            ExplorerList.Clear();
            _explorerList.Clear();
            IsChecks.Clear();
            FileIDNow = "search";
            FileNameNow = "搜索";
            DiskType = "search";
            // Passes the search text as the second argument, so the results crumb can show it.
            ServeRespone SR = RefreshAddressList(FileIDNow, SearchStr);
            PageCount = 0 + "项";
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            if (OpenWorker != null && OpenWorker.IsBusy)
            {
                OpenWorker.CancelAsync();
                OpenWorker.Dispose();
            }
            OpenWorker = new BackgroundWorker();
            OpenWorker.WorkerSupportsCancellation = true;
            OpenWorker.DoWork += OpenSearchWorker;
            OpenWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;

            parameter.SearchStr = SearchStr;
            parameter.HandelBool = HandelBool;

            OpenWorker.RunWorkerAsync(parameter);

            return SR;
        }
        private void OpenSearchWorker(object sender, DoWorkEventArgs e)
        {
            loadingVis = Visibility.Visible;
            SearchFileParameter parameter = (SearchFileParameter)e.Argument;
            File_Info_Model File_Info = new File_Info_Model();
            File_Info.File_ID = "0";
            // Every search starts from the cloud root, id "0". The only inputs taken from the
            // caller are the text and the page.
            ServeRespone SR = MainPageControl.Search(File_Info, "true", "cloud", "all", parameter.SearchStr, (parameter.PageNumber * Limit) + "", Limit + "");
            SR.AsynParameter = parameter;
            e.Result = SR;
        }

        #endregion
        #region 我的分享
        /// <summary>
        /// Loads the user's own shares into ShareList. The address bar is not rebuilt, and setting
        /// DiskType to "分享" disables the back/forward arrows.
        /// </summary>
        public void MyShareRefresh(int PageNumber = 0)
        {
            Interlocked.Increment(ref AsynPriority);
            PageAsynParameter parameter = new PageAsynParameter();
            parameter.AsynPriority = AsynPriority;
            parameter.AsynMessage = AsynMessage.MyShare;
            parameter.PageNumber = PageNumber;

            ShareList.Clear();
            // Any value other than "cloud" turns both arrows off in the DiskType setter.
            DiskType = "分享";
            PageCount = 0 + "项";
            if (OpenWorker != null && OpenWorker.IsBusy)
            {
                OpenWorker.CancelAsync();
                OpenWorker.Dispose();
            }
            OpenWorker = new BackgroundWorker();
            OpenWorker.WorkerSupportsCancellation = true;
            OpenWorker.DoWork += MyShareRefreshWorker;
            OpenWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;

            OpenWorker.RunWorkerAsync(parameter);
        }
        private void MyShareRefreshWorker(object sender, DoWorkEventArgs e)
        {
            loadingVis = Visibility.Visible;
            PageAsynParameter parameter = (PageAsynParameter)e.Argument;
            ServeRespone SR = ServeCloud.GetShareList("user|group|link", null, null, (parameter.PageNumber * Limit) + "", Limit + "", "0");
            SR.AsynParameter = parameter;
            e.Result = SR;
        }
        #endregion
        #region 与我共享
        /// <summary>
        /// Loads shares received by the user. It follows the same path as MyShareRefresh, with a
        /// different worker and DiskType "与我".
        /// </summary>
        public void ShareFmRefresh(int PageNumber = 0)
        {
            Interlocked.Increment(ref AsynPriority);
            PageAsynParameter parameter = new PageAsynParameter();
            parameter.AsynPriority = AsynPriority;
            parameter.AsynMessage = AsynMessage.ShareFm;
            parameter.PageNumber = PageNumber;

            ShareList.Clear();
            DiskType = "与我";
            PageCount = 0 + "项";
            if (OpenWorker != null && OpenWorker.IsBusy)
            {
                OpenWorker.CancelAsync();
                OpenWorker.Dispose();
            }
            OpenWorker = new BackgroundWorker();
            OpenWorker.WorkerSupportsCancellation = true;
            OpenWorker.DoWork += ShareFmRefreshWorker;
            OpenWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;

            OpenWorker.RunWorkerAsync(parameter);
        }
        private void ShareFmRefreshWorker(object sender, DoWorkEventArgs e)
        {
            loadingVis = Visibility.Visible;
            PageAsynParameter parameter = (PageAsynParameter)e.Argument;
            ServeRespone SR = ServeCloud.GetShareMeList(null, "user|group", null, null, (parameter.PageNumber * Limit) + "", Limit + "");
            SR.AsynParameter = parameter;
            e.Result = SR;
        }
        #endregion
        #region 回收站
        /// <summary>
        /// Loads the recycle bin into RecycleList. It uses the same worker and priority path as the
        /// other loads and also skips the address bar.
        /// </summary>
        public void RecycleRefresh(int PageNumber = 0)
        {
            Interlocked.Increment(ref AsynPriority);
            PageAsynParameter parameter = new PageAsynParameter();
            parameter.AsynMessage = AsynMessage.Recycle;
            parameter.AsynPriority = AsynPriority;
            parameter.PageNumber = PageNumber;

            RecycleList.Clear();
            DiskType = "recycle";
            PageCount = 0 + "项";
            if (OpenWorker != null && OpenWorker.IsBusy)
            {
                OpenWorker.CancelAsync();
                OpenWorker.Dispose();
            }
            OpenWorker = new BackgroundWorker();
            OpenWorker.WorkerSupportsCancellation = true;
            OpenWorker.DoWork += RecycleRefreshWorker;
            OpenWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;

            OpenWorker.RunWorkerAsync(parameter);
        }
        private void RecycleRefreshWorker(object sender, DoWorkEventArgs e)
        {
            loadingVis = Visibility.Visible;
            PageAsynParameter parameter = (PageAsynParameter)e.Argument;
            File_Info_Model FIM = new File_Info_Model();
            // The recycle bin is listed from the fixed root id "R_0" on disk type "recycle".
            FIM.File_ID = "R_0";
            ServeRespone SR = ServeCloud.Get_File_Info(FIM, null, "false", "recycle", "all", (parameter.PageNumber * Limit) + "", Limit + "");
            SR.AsynParameter = parameter;
            e.Result = SR;
        }
        #endregion
        #region 页面按钮分页GetPageList
        /// <summary>
        /// One button per page of the current result, built on page 0 and reused for later pages.
        /// PageBtnList is the window of these shown to the user.
        /// </summary>
        public List<PageBtn> PageBtns = new List<PageBtn>();
        private ObservableCollection<PageBtn> _pageBtnList = new ObservableCollection<PageBtn>();

        public ObservableCollection<PageBtn> PageBtnList
        {
            get { return _pageBtnList; }
        }

        /// <summary>
        /// Number of pages in the current result; 0 when everything fits on one page. It is
        /// refreshed through the "Pages" notice in GetPageList.
        /// </summary>
        public int Pages
        {
            get
            {
                return PageBtns.Count;
            }
        }
        /// <summary>
        /// Builds the visible page buttons. Example with total 10000, so 10 pages: on page 5 it
        /// shows 0, a -1 marker, 4, 5, 6, a -2 marker and 9. On page 8 it shows 0, a -1 marker, 7,
        /// 8 and 9.
        /// </summary>
        public void GetPageList(long total, _PageAsynParameter parameter)
        {
            if (total <= Limit)
            {
                PageBtnList.Clear();
                PageBtns.Clear();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Pages"));
            }
            else
            {
                PageBtnList.Clear();
                // Rounds up. Example: total 2500 with Limit 1000 gives 2 + 1 = 3 pages.
                long number = total / Limit + (total % Limit > 0 ? 1 : 0);
                // PageBtns is only rebuilt for page 0, which every fresh load requests. Later
                // pages reuse the buttons and the stored parameter from that first page.
                if (parameter.PageNumber == 0)
                {
                    PageBtnList.Clear();
                    PageBtns.Clear();
                    for (int i = 0; i < number; i++)
                    {
                        PageBtns.Add(new PageBtn() { PageNumber = i, _Parameter = parameter });
                    }
                    PageBtns[0].PBtnSelected = true;
                }
                // Pages 0 and 1 show the first three buttons, or fewer when there are fewer pages.
                // Example: 2 pages give buttons 0 and 1 only.
                if (parameter.PageNumber < 2)
                {
                    for (int i = 0; i <= (PageBtns.Count <= 2 ? PageBtns.Count - 1 : 2); i++)
                    {
                        PageBtnList.Add(PageBtns[i]);
                    }
                }
                else if (parameter.PageNumber > 2 && parameter.PageNumber > number - 3)
                {
                    // Near the end, the last three pages are inserted at the front one by one,
                    // highest first, so they end up in ascending order.
                    for (int i = (int)number - 1; i > number - 4; i--)
                    {
                        PageBtnList.Insert(0, PageBtns[i]);
                    }
                }
                else
                {
                    // Shows the page before, the page itself and the page after, stopping at the
                    // last page. Example: page 2 of 10 shows 1, 2, 3.
                    for (int i = parameter.PageNumber - 1; i < (PageBtns.Count < parameter.PageNumber + 2 ? PageBtns.Count : parameter.PageNumber + 2); i++)
                    {
                        PageBtnList.Add(PageBtns[i]);
                    }
                }
                // If the window starts at page 1, page 0 is added directly. If it starts later,
                // page 0 comes first, followed by a placeholder entry with PageNumber -1 where
                // pages are skipped.
                if (PageBtnList[0].PageNumber == 1)
                {
                    PageBtnList.Insert(0, PageBtns[0]);
                }
                else if (PageBtnList[0].PageNumber > 1)
                {
                    PageBtnList.Insert(0, new PageBtn() { PageNumber = -1 });
                    PageBtnList.Insert(0, PageBtns[0]);
                }
                // The end is mirrored: if page number-2 is last, the last page is added directly.
                // If an earlier page is last, a -2 placeholder comes before the last page.
                if (PageBtnList[PageBtnList.Count - 1].PageNumber == number - 2)
                {
                    PageBtnList.Add(PageBtns[(int)number - 1]);
                }
                else if (PageBtnList[PageBtnList.Count - 1].PageNumber < number - 2)
                {
                    PageBtnList.Add(new PageBtn() { PageNumber = -2 });
                    PageBtnList.Add(PageBtns[(int)number - 1]);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Pages"));
            }
        }
        /// <summary>
        /// Repeats the original load for the clicked page, using the parameter stored in the
        /// button. Placeholder entries carry no parameter; the resulting exception is caught, and
        /// the click does nothing.
        /// </summary>
        public void PageBtnClick(PageBtn PB)
        {
            try
            {
                switch (PB._Parameter.AsynMessage)
                {
                    case AsynMessage.OpenFolder:
                        OpenFolderParameter openParameter = (OpenFolderParameter)PB._Parameter;
                        OpenFolder(openParameter.File_ID, openParameter.File_Name, openParameter.isrec, openParameter._Type, openParameter.HandelBool, openParameter.Handle, openParameter.DiskType, PB.PageNumber);
                        break;
                    case AsynMessage.Classify:
                        ClassifyParameter classifyParameter = (ClassifyParameter)PB._Parameter;
                        Classify(classifyParameter.File_ID, classifyParameter.File_Name, classifyParameter._Type, PB.PageNumber);
                        break;
                    case AsynMessage.Search:
                        SearchFileParameter searchParameter = (SearchFileParameter)PB._Parameter;
                        SearchFile(searchParameter.SearchStr, searchParameter.HandelBool, PB.PageNumber);
                        break;
                    case AsynMessage.MyShare:
                        MyShareRefresh(PB.PageNumber);
                        break;
                    case AsynMessage.ShareFm:
                        ShareFmRefresh(PB.PageNumber);
                        break;
                    case AsynMessage.Recycle:
                        RecycleRefresh(PB.PageNumber);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #endregion
        #region 静态字段
        /// <summary>
        /// Default view state: the cloud root, id "0", named "我的云盘".
        /// </summary>
        private static string disktype = "cloud";
        private static string _fileIDNow = "0";
        private static string _fileNameNow = "我的云盘";
        public static Visibility ExplorerListVis = Visibility.Visible;
        public static Visibility ShareListVis = Visibility.Collapsed;
        /// <summary>
        /// Shared by all instances. Each load increments it, and ApplyOpenWorkerResult drops
        /// results stamped with a lower value.
        /// </summary>
        public static long AsynPriority = 0;
        /// <summary>
        /// Page size for every list request and the multiplier for offsets. It is also the
        /// threshold in GetPageList above which page buttons appear.
        /// </summary>
        public static int Limit = 1000;
        #endregion
    }
}
