/*
 * Shows a window that lists history file entries passed in by the caller, and drives a context
 * menu to download, delete, copy and preview the selected entries. The constructor binds the
 * caller's collection straight to the list view, so an entry removed after a successful server
 * delete disappears from the list and from every other holder of that collection. Downloads go to
 * MainPageControl with the "backup" tag. Deletes and previews go through ServeCloud, and copies
 * are staged on the main window's page object. Each time the menu opens, its items are enabled or
 * disabled from the lock state and access list of the selected entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Web;
using valrarex.Controls;
using valrarex.Models;
using valrarex.Serves;
using System.Net.Http;
using Vlc.DotNet.Core;
using System.Windows.Threading;

namespace valrarex.View
{
    /// <summary>
    /// History.xaml 的交互逻辑
    /// </summary>
    public partial class History : Window
    {
        /// <summary>
        /// The same collection instance the caller passed in, not a copy, so removing an entry here
        /// also changes the caller's collection.
        /// </summary>
        private ObservableCollection<File_Info_Model> HistoryList = null;
        /// <summary>
        /// Holds the most recently opened image preview window; each new preview replaces this
        /// reference.
        /// </summary>
        private ImagePreview imp = null;
        private VideoPlayer vmp = null;
        public History(ObservableCollection<File_Info_Model> List)
        {
            // The owner is set before the window is shown, which ties this window to the
            // application's main window.
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            HistoryList = List;
            this.HistoryListView.ItemsSource = HistoryList;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds inside a MouseLeftButtonDown
            // handler; this lets the borderless grid move the window.
            this.DragMove();
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

       private void ListView_Menu_DownLoad(object sender, RoutedEventArgs e) 
        {
            // With nothing selected the handler does nothing; connectivity is checked before the
            // folder dialog so the user is not asked for a folder while offline.
            if (HistoryListView.SelectedItems.Count > 0)
            {
                if (!WindowAPIServe.PingIp())
                {
                    MessageBox.Show("网络链接出错");
                }
                else { 
                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                    System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        String savepath = dialog.SelectedPath;
                        // The selection is copied into a plain list so the download receives a
                        // fixed set even if the selection changes later.
                        List<File_Info_Model> list = new List<File_Info_Model>();
                        foreach (File_Info_Model model in HistoryListView.SelectedItems)
                        {
                            list.Add(model);
                        }
                        MainPageControl.DownLoad(list, savepath, "backup");
                    }
                }
            }
        }

        private void ListView_Menu_Delete(object sender, RoutedEventArgs e) 
        {
            if (MessageBox.Show("历史文件被删除后无法恢复，确定要删除所选文件吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Only the primary SelectedItem is sent for deletion, even when several rows are
                // selected.
                File_Info_Model model = HistoryListView.SelectedItem as File_Info_Model;
                if (model == null) return;
                ObservableCollection<File_Info_Model> modelList = new ObservableCollection<File_Info_Model>();
                modelList.Add(model);
                // The "backup" scope matches the tag used for downloads from this window.
                ServeRespone SR = ServeCloud.Operation("delete", "", "backup", modelList);
                // A success is the string "200"; any other code is reported through
                // ExceptionMessage with this window as owner.
                if (SR.Status_Code == "200")
                {
                    // modelList holds only the selected model, so the File_ID match removes
                    // exactly that entry, and the ObservableCollection notifies the bound list
                    // view.
                    foreach (File_Info_Model m1 in modelList)
                    {
                        if (m1.File_ID == model.File_ID)
                        {
                            HistoryList.Remove(m1);
                            break;
                        }
                    }
                }
                else { ServeCloud.ExceptionMessage(SR, this); }
            }
        }

        private void ListView_Menu_Copy(object sender, RoutedEventArgs e)
        {
            List<File_Info_Model> list = new List<File_Info_Model>();
            foreach (File_Info_Model model in HistoryListView.SelectedItems) { list.Add(model); }
            // Only stores the selection and the "copy" mode on the main window's shared page
            // object; nothing is sent to the server here.
            MainWindow.MP.SetCopyFile(list);
            MainWindow.MP.MoveOrCopy = "copy";
        }

        private void ListView_Menu_PreView(object sender, RoutedEventArgs e)
        {
            // SelectedItem may be null; any exception raised inside the try block ends in the
            // message at the catch.
            File_Info_Model model = HistoryListView.SelectedItem as File_Info_Model;
            try
            {
                PreViewModel psm = ServeCloud.Get_PreView_Uril(model, null);
                
                // When IsPreView is false, no preview is attempted, and the user is offered a
                // download-and-open through MainPage.LoadOpen instead.
                if (psm.IsPreView)
                {
                    if (psm.Status_code == "200")
                    {
                        if (model.Type == "image")
                        {
                            // Collects every image in the whole history, not only the selected
                            // ones, so the viewer can page through them; ThisIndex gives the
                            // selected model's position within that filtered list as the start.
                            List<File_Info_Model> modelList = new List<File_Info_Model>();
                            foreach (File_Info_Model tm in HistoryList)
                            {
                                if (tm.Type == "image")
                                {
                                    modelList.Add(tm);
                                }
                            }
                            imp = new ImagePreview(modelList, model.ThisIndex(modelList), null, null);
                            imp.Show();
                            // Returning here skips the video and document branches below.
                            return;
                        }
                        if (model.Type == "video" || model.Type == "music" )
                        {
                            // Only these extensions, compared case-insensitively, depend on
                            // Transcode_Status; any other video or music file opens the player at
                            // once.
                            if (model.File_Ext.Equals("3gptest", StringComparison.OrdinalIgnoreCase) || model.File_Ext.Equals("avitest", StringComparison.OrdinalIgnoreCase) || model.File_Ext.Equals("movtest", StringComparison.OrdinalIgnoreCase))
                            {
                                switch (model.Transcode_Status)
                                {
                                    case "wait":
                                        // Choosing OK only requests transcoding; the player is not
                                        // opened in this pass, so the user has to open the file
                                        // again later.
                                        if (System.Windows.MessageBox.Show("当前格式不支持播放，是否转码[106]", "提示", MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                                        {
                                            ServeRespone SR = ServeCloud.VideoTranstate(model.File_ID);
                                            if (SR.Status_Code != "200")
                                            {
                                                ServeCloud.ExceptionMessage(SR, null);
                                            }
                                        }
                                        break;
                                    // Status strings are matched exactly, and a value that matches
                                    // no case does nothing.
                                    case "progess":
                                        System.Windows.MessageBox.Show("视频正在转码，请稍等");
                                        break;
                                    // "success", "none" and "notran" all open the player on
                                    // psm.Url in the same way.
                                    case "success":
                                        vmp = new VideoPlayer(psm.Url, this);
                                        vmp.Show();
                                        break;
                                    case "fail":
                                        System.Windows.MessageBox.Show("转码失败，无法播放");
                                        break;
                                    case "none":
                                        vmp = new VideoPlayer(psm.Url,this);
                                        vmp.Show();
                                        break;
                                    case "notran":
                                        vmp = new VideoPlayer(psm.Url, this);
                                        vmp.Show();
                                        break;
                                }
                            }
                            else
                            {
                                vmp = new VideoPlayer(psm.Url, this);
                                vmp.Show();
                            }
                        }
                        else if (model.Type == "document" || model.Type == "other")
                        {
                           Uri previewUri;
                           // Only absolute http or https URLs are passed to Process.Start, which
                           // opens them with the system's default handler; any other scheme or a
                           // malformed URL shows the not-found message.
                           if (Uri.TryCreate(psm.Url, UriKind.Absolute, out previewUri)
                               && (previewUri.Scheme == Uri.UriSchemeHttp || previewUri.Scheme == Uri.UriSchemeHttps))
                           {
                               System.Diagnostics.Process.Start(previewUri.AbsoluteUri);
                           }
                           else
                           {
                               System.Windows.MessageBox.Show("目标文件不存在！");
                           }
                        }
                    }
                    else
                    {
                        // A failed preview response is repackaged as a ServeRespone so the shared
                        // ExceptionMessage reporter can show it.
                        ServeRespone failure = new ServeRespone();
                        failure.Status_Code = psm.Status_code;
                        failure.Message = psm.Message;
                        ServeCloud.ExceptionMessage(failure,this);
                    }
                }
                else 
                {
                    if (MessageBox.Show("暂不支持此类文件，是否下载后查看？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        MainPage.LoadOpen(model);
                    }
                }
            }
            catch (Exception) {
                System.Windows.MessageBox.Show("目标文件不存在！");
            }
        }


        /// <summary>
        /// When any selected entry is locked, only delete stays enabled and the method returns.
        /// Otherwise every item is enabled again and only the open item is recalculated.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The loops cast each entry of cm.Items to MenuItem, so the menu is expected to
            // contain only MenuItem entries.
            ContextMenu cm = sender as ContextMenu;
            // The open item's access check uses only the primary selection, even when several rows
            // are selected.
            File_Info_Model selected = HistoryListView.SelectedItem as File_Info_Model;
            foreach (File_Info_Model model in HistoryListView.SelectedItems)
            {
                if (model.IsLock)
                {
                    foreach (MenuItem item in cm.Items)
                    {
                        if (item.Name == "删除")
                        {
                            item.IsEnabled = true;
                        }
                        else
                        {
                            item.IsEnabled = false;
                        }
                    }
                    return;
                }
            }
            foreach (MenuItem item in cm.Items) item.IsEnabled = true;
            foreach (MenuItem item in cm.Items)
            {
                if (item.Name == "打开")
                {
                    item.IsEnabled = false;
                    if (selected == null) break;
                    foreach (string access in selected.ReadOrEditOrPlay)
                    {
                        if (access == "read" || access == "play")
                        {
                            item.IsEnabled = true;
                            break;
                        }
                    }
                    break;
                }
            }
        }

        private void ListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // Scans every entry in the list, not just the selected one; at the first locked entry
            // it queues one MyMessageBox on the main window and stops, so each selection event
            // adds at most one message.
            foreach (File_Info_Model m in HistoryListView.ItemsSource)
            {
                if (m.IsLock)
                {
                    (Application.Current.MainWindow as MainWindow).MyMessageList.Add(new MyMessageBox(m, null, this));
                    return;
                }
            }
        }
    }
}
