/*
 * Shows cloud-drive folders in a tree that loads one level at a time and lets the user pick one
 * folder or create a new one. When the window first renders, it adds a root node with ID "0" and
 * fills in that root's subfolders through GetNodeStructure. Each folder node is given one empty
 * placeholder child. Expander_Click later swaps that placeholder for the real subfolders. The
 * confirm button copies the selected node into resultCTM before closing, so callers read it once
 * the window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valrarex.Models;
using valrarex.Serves;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace valrarex.View
{
    /// <summary>
    /// CloudTree.xaml 的交互逻辑
    /// </summary>
    public partial class CloudTree : Window
    {
        /// <summary>
        /// Stays null unless the confirm button ran. It is also null if that button ran with
        /// nothing selected.
        /// </summary>
        public CloudTreeItemModel resultCTM;

        /// <summary>
        /// Holds the single root node. GetTreeModel reaches it as ctimo[0], so the root must
        /// already be added before that method runs.
        /// </summary>
        ObservableCollection<CloudTreeItemModel> ctimo = new ObservableCollection<CloudTreeItemModel>();

        public CloudTree()
        {
            InitializeComponent();
            // Because the collection is observable, nodes added later show up in the tree without
            // rebinding.
            FolderTreeView.ItemsSource = ctimo;
        }

        /// <summary>
        /// 窗口拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove throws InvalidOperationException unless the left mouse button is held
            // down.
            this.DragMove();
        }

        private void TreeViewItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if(FolderTreeView.SelectedItem == null)
            {
                // Shows the warning without blocking, then returns at once so that no folder is
                // created.
                MyMessageBox mmb = new MyMessageBox(null, "请选择一个文件夹", this);
                mmb.Show();
                return;
            }
            CloudTreeItemModel ctm = FolderTreeView.SelectedItem as CloudTreeItemModel;
            // After the dialog closes, an empty New_Name means nothing was entered or the dialog
            // was dismissed, so no request is sent.
            Rename_Windows rw = new Rename_Windows("新建文件夹", "", "新建文件夹", this);
            rw.ShowDialog();
            if (rw.New_Name != "")
            {
                // Checks the network before the request and stops early with a message if there is
                // no connection.
                if (!WindowAPIServe.PingIp())
                {
                    MessageBox.Show("网络链接出错");
                    return;
                }
                // Sends the parent's ID with a list holding one name. The new folder inherits the
                // parent's Disk_Type.
                ServeRespone sr = ServeCloud.Creat_Folder(ctm.File_ID, new List<string>() { rw.New_Name }, ctm.Disk_Type);
                if (sr.Status_Code != "200")
                {
                    ServeCloud.ExceptionMessage(sr, this);
                    return;
                }
                else
                {
                    // A successful entity is an ArrayList of dictionaries. The first one describes
                    // the created folder: its "number" becomes File_ID and its returned "new_name"
                    // becomes the displayed name.
                    Dictionary<string, object> result = (sr.Entity as ArrayList)[0] as Dictionary<string, object>;
                    CloudTreeItemModel model = new CloudTreeItemModel();
                    model.File_ID = result["number"].ToString();
                    model.Parent_ID = ctm.File_ID;
                    model.File_Name = result["new_name"].ToString();
                    model.Type = "folder";
                    model.DisplayIco = "pack://application:,,,/valrarex;component/Resources/Main文件夹.png";
                    model.Disk_Type = ctm.Disk_Type;
                    // Inserting at index 0 puts the new folder first among its siblings. Unlike
                    // fetched folders, it gets no placeholder child.
                    ctm.Nodes.Insert(0, model);
                }

            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // The as cast leaves null when nothing is selected.
            resultCTM = FolderTreeView.SelectedItem as CloudTreeItemModel;
            Close();
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            CloudTreeItemModel model = new CloudTreeItemModel();
            model.File_ID = "0";
            model.File_Name = "我的云盘";
            model.Type = "folder";
            model.DisplayIco = "pack://application:,,,/valrarex;component/Resources/Main文件夹.png";
            model.Disk_Type = "cloud";
            ctimo.Add(model);

            // Must run after ctimo.Add, because GetTreeModel adds children to ctimo[0].
            GetTreeModel();
        }

        /// <summary>
        /// 账户文件夹列表
        /// </summary>
        private void GetTreeModel()
        {
            //加载第一层级
            File_Info_Model model = new File_Info_Model();
            model.File_Name = "我的云盘";
            model.File_ID = "0";
            model.Type = "folder";
            model.Disk_Type = "cloud";
            // Asks for category "all" with is_rec "false". The reply keeps only folders.
            ServeRespone sr = GetNodeStructure(model, "false", "cloud", "all");
            if (sr.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(sr, this);
                return;

            }
            // On success GetNodeStructure has already replaced Entity with a
            // List<CloudTreeItemModel>, so this cast depends on the status check above.
            foreach (CloudTreeItemModel item in (sr.Entity as List<CloudTreeItemModel>))
            {
                ctimo[0].Nodes.Add(item);
            }
            // Set only after the children are added, and only on success.
            ctimo[0].IsCheck = true;
            ctimo[0].IsEx = true;
        }

        private ServeRespone GetNodeStructure(File_Info_Model Fim, string is_rec, string disk_type, string category)
        {
            //Fim.File_Name  Fim.File_ID  Fim.Type  Fim.Disk_Type
            ServeRespone sr = ServeCloud.Get_File_Info(Fim, null, is_rec, disk_type, category, null, null);
            List<File_Info_Model> files;
            List<CloudTreeItemModel> nodes = new List<CloudTreeItemModel>();
            if (sr.Status_Code == "200")
            {
                // The service returns a KeyValuePair whose long key is ignored here; only the file
                // list is used.
                files = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Value;
                foreach (File_Info_Model item in files)
                {
                    // Entries whose Type is not "folder" are dropped, so plain files never appear
                    // in the tree.
                    if (item.Type == "folder")
                    {
                        CloudTreeItemModel model = new CloudTreeItemModel();
                        model.File_ID = item.File_ID;
                        model.Parent_ID = item.Father_ID;
                        model.File_Name = item.File_Name;
                        model.Type = item.Type;
                        model.DisplayIco = item.DisplayIco;
                        model.Disk_Type = item.Disk_Type;
                        // This empty child makes the node expandable before its real children are
                        // known. Expander_Click clears it.
                        model.Nodes.Add(new CloudTreeItemModel());
                        nodes.Add(model);
                    }
                }
                // Entity is replaced only on success. On failure the caller gets the original
                // response back.
                sr.Entity = nodes;
            }
            return sr;

        }

        /// <summary>
        /// 当Expander点击时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton tb = sender as System.Windows.Controls.Primitives.ToggleButton;
            // The toggle button's DataContext is the tree node that owns it.
            CloudTreeItemModel model = tb.DataContext as CloudTreeItemModel;
            
                File_Info_Model Fim = new File_Info_Model();
                Fim.File_Name = model.File_Name;
                Fim.File_ID = model.File_ID;
                Fim.Type = model.Type;
                Fim.Disk_Type = model.Disk_Type;
                // Runs on every click, collapsing included, so the children are fetched again each
                // time. If the request then fails, the node is left with no children.
                model.Nodes.Clear();
                ServeRespone sr = ServeCloud.Get_File_Info(Fim, null, "false", Fim.Disk_Type, "all", null, null);
                if (sr.Status_Code != "200")
                {
                    ServeCloud.ExceptionMessage(sr, this);
                    return;
                }
                List<File_Info_Model> files = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Value;
                foreach (File_Info_Model item in files)
                {
                    if (item.Type == "folder")
                    {
                        CloudTreeItemModel ctim = new CloudTreeItemModel();
                        ctim.File_ID = item.File_ID;
                        ctim.Parent_ID = item.Father_ID;
                        ctim.File_Name = item.File_Name;
                        ctim.Type = item.Type;
                        ctim.DisplayIco = item.DisplayIco;
                        ctim.Disk_Type = item.Disk_Type;
                        ctim.Nodes.Add(new CloudTreeItemModel());
                        model.Nodes.Add(ctim);
                    }
                }

        }
    }
}
