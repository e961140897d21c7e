/*
 * Static helpers behind the main page that turn server responses into File_Info_Model lists and
 * start downloads and uploads. History listing reads each dictionary in the response, fills a
 * model and formats its size. Downloads split the selection into files, handed to LoadPageControl
 * on a task, and folders, whose local directories are created before their contents are fetched
 * and queued. Folder uploads scan local trees, ask the server to create the folders, map the
 * returned IDs back onto files by relative path and queue the files grouped by parent folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;

using valrarex.Models;
using valrarex.Serves;
using valrarex.ViewModels;
using valrarex.View;

namespace valrarex.Controls
{
    public class MainPageControl
    {
        /// <summary>
        /// Appends models to the caller's List and returns SR with Entity replaced by that list. A
        /// non-200 response is returned as is, with nothing added.
        /// </summary>
        public static ServeRespone GetHistoryFileList(ObservableCollection<File_Info_Model> List, string File_ID)
        {
            ServeRespone SR = ServeCloud.GetHistoryList(File_ID);
            if (SR.Status_Code != "200") return SR;
            var Files = SR.Entity as ArrayList;

            // Entity must be an ArrayList of string-keyed dictionaries; every key below is read
            // with the indexer, so an entry without one throws KeyNotFoundException.
            foreach (Dictionary<string, object> entry in Files)
            {
                File_Info_Model fim = new File_Info_Model();

                fim.File_ID = entry["number"].ToString();
                fim.DisplayIco = ServeCloud.Get_Image(entry["type"].ToString(), entry["file_ext"].ToString());
                fim.Type = entry["type"].ToString() == "folder" ? "folder" : entry["file_type"].ToString();
                // Folders keep their name, while files get name, a dot and file_ext, so "report"
                // with "pdf" becomes "report.pdf".
                fim.File_Name = fim.Type == "folder" ? entry["name"].ToString() : entry["name"].ToString() + "." + entry["file_ext"];
                if (fim.Type != "folder")
                    fim.File_Size = Convert.ToInt64(entry["bytes"]);
                fim.IsLock = Convert.ToBoolean(entry["is_lock"]);
                if (fim.IsLock)
                    fim.Lock_Reason = entry["lock_reason"] == null ? "" : entry["lock_reason"].ToString();

                fim.File_Ext = entry["file_ext"].ToString();
                fim.Disk_Type = "history";
                fim.Last_Alter_Time = entry["last_update_date"].ToString();
                // The extension is the text after the last dot of File_Name, so "a.b.mp4" gives
                // "mp4" and a name with no dot gives the whole name. The service's reply is split
                // on '/' into a list of actions.
                fim.ReadOrEditOrPlay = ServeCloud.ReadOrEditOrPlay(fim.File_Name.Split('.')[fim.File_Name.Split('.').Length - 1]).Split('/');

                // Sizes of 1 to 1023 bytes show as "1KB". Above 1 GiB the value is shown in GB and
                // above 1 MiB in MB, each to two decimals; anything else is shown as whole KB. For
                // example, 1572864 bytes gives 1.5MB and 0 bytes gives 0KB. Decimal Math.Round
                // rounds halves to even, so 2560 bytes shows as 2KB.
                decimal size = fim.File_Size;
                if (fim.File_Size > 0 && fim.File_Size < 1024)
                    fim.File_Size_Display = "1KB";
                else
                    fim.File_Size_Display = size > 1024 * 1024 * 1024 ? Math.Round(size / (1024 * 1024 * 1024), 2) + "GB" : size > 1024 * 1024 ? Math.Round(size / (1024 * 1024), 2) + "MB" : Math.Round(size / 1024) + "KB";

                // Only 3gp, avi and mov files, in any letter case, read transcode_status from the
                // entry. Every other type is set to "none".
                fim.Transcode_Status = (fim.File_Ext.Equals("3gp", StringComparison.OrdinalIgnoreCase) ||
                                        fim.File_Ext.Equals("avi", StringComparison.OrdinalIgnoreCase) ||
                                        fim.File_Ext.Equals("mov", StringComparison.OrdinalIgnoreCase))
                    ? entry["transcode_status"].ToString()
                    : "none";

                List.Add(fim);
            }
            SR.Entity = List;
            return SR;
        }

        /// <summary>
        /// Searches from File_ID "0" by category alone, with no disk type and no search text,
        /// paging by the given offset and limit.
        /// </summary>
        public static ServeRespone GetCategoryList(string Category, string Offset, string Limit)
        {
            File_Info_Model fim = new File_Info_Model();
            fim.File_ID = "0";
            return ServeCloud.SearchResource(fim, null, Category, null, false, Offset, Limit);
        }

        /// <summary>
        /// The session check comes first; if it fails, the message is shown and nothing is queued
        /// or created on disk.
        /// </summary>
        public static void DownLoad(List<File_Info_Model> DownLoadList, string path, string DiskType)
        {
            ServeRespone SR;
            SR = ServeCloud.IsEfficacy();
            if (SR.Status_Code != "200")
            {
                ServeCloud.ExceptionMessage(SR, null);
                return;
            }
            List<File_Info_Model> File_Down_List = new List<File_Info_Model>();
            List<File_Info_Model> Folder_Down_List = new List<File_Info_Model>();
            foreach (File_Info_Model fim in DownLoadList)
            {
                if (fim.Type != "folder")
                {
                    string local = path + @"\" + fim.File_Name;
                    // Names that would resolve outside the chosen folder are skipped without
                    // notice.
                    if (!IsWithinFolder(path, local))
                        continue;
                    fim.Local_Address = local;
                    File_Down_List.Add(fim);
                }
                else
                    Folder_Down_List.Add(fim);
            }

            // File and folder downloads each run on their own task, and this method returns
            // without waiting for either.
            if (File_Down_List.Count != 0)
            {
                Task task = new Task(() =>
                {
                    Down_Load_File(File_Down_List);
                });
                task.Start();
            }

            if (Folder_Down_List.Count != 0)
            {
                Task task = new Task(() =>
                {
                    Down_Load_Folder(ref Folder_Down_List, path, DiskType);
                });
                task.Start();
            }
        }

        public static void Down_Load_File(List<File_Info_Model> File_Down_List)
        {
            LoadPageControl.Get_Down_Load_List(File_Down_List);
        }

        /// <summary>
        /// For each folder, makes a fresh local directory, fetches the folder's whole content
        /// listing, creates its subfolders and queues its files.
        /// </summary>
        public static void Down_Load_Folder(ref List<File_Info_Model> Folder_Down_List, string path, string Disk_Type)
        {
            foreach (File_Info_Model f in Folder_Down_List)
            {
                string local = path + @"\" + f.File_Name;
                if (!IsWithinFolder(path, local))
                    continue;
                f.Local_Address = local;
                int i = 0;
                // An existing name gets a counter appended to the current address, so "Docs"
                // becomes "Docs(1)" and then "Docs(1)(2)".
                while (Directory.Exists(f.Local_Address))
                    f.Local_Address = f.Local_Address + "(" + (++i) + ")";
                Directory.CreateDirectory(f.Local_Address);

                ServeRespone sr = ServeCloud.Get_File_Info(f, null, "true", Disk_Type, "all");
                if (sr.Status_Code == "200")
                {
                    // Entity holds a pair whose Value is the flat content list; the long key is
                    // not used here.
                    List<File_Info_Model> Infos = ((KeyValuePair<long, List<File_Info_Model>>)sr.Entity).Value;
                    List<File_Info_Model> NotEmptyfolder = new List<File_Info_Model>();
                    foreach (File_Info_Model a in Infos)
                    {
                        // Entries whose Local_Address does not fall inside the newly made
                        // directory are skipped.
                        if (!IsWithinFolder(f.Local_Address, a.Local_Address))
                            continue;
                        if (a.Type == "folder")
                        {
                            // Subfolders are created even when they hold no files; CreateDirectory
                            // also makes missing parents and does nothing if the directory exists.
                            Directory.CreateDirectory(a.Local_Address);
                        }
                        else
                            NotEmptyfolder.Add(a);
                    }

                    // A folder that holds only subfolders counts as empty here too. In that case a
                    // finished record is saved and pushed to the load page instead.
                    if (NotEmptyfolder.Count != 0)
                        LoadPageControl.Get_Down_Load_List(NotEmptyfolder);
                    else
                    {
                        Load_File_Model LFM = new Load_File_Model();
                        LFM.DisplayIco = "pack://application:,,,/valrarex;component/Resources/Main文件夹.png";
                        LFM.File_Name = "(空)" + f.File_Name;
                        LFM.File_Size_Display = "0 KB/0 KB";
                        LFM.Load_Speed = "0 KB/S";
                        LFM.OverTime = DateTime.Now.ToString();
                        LFM.Display_State = "下载完成";
                        // A new GUID, so entries made in one pass never share a progress ID.
                        LFM.Progress_ID = Guid.NewGuid().ToString("N");
                        LFM.Local_Address = f.Local_Address;
                        LFM.State = "完成";
                        LFM.Progress_Type = "Down_Load";

                        LoadPageControl.LoadDataBase("添加", new List<Load_File_Model> { LFM });
                        LoadPage.LoadPage_LoadQueEvent(LFM);
                    }
                }
                else
                {
                    // The local directory made above stays in place after a failure, and the loop
                    // goes on to the next folder.
                    ServeCloud.ExceptionMessage(sr, null);
                    continue;
                }
            }
        }

        /// <summary>
        /// Both paths are normalised first, and the root gets a trailing backslash, so "C:\dl2\x"
        /// does not count as inside "C:\dl". The length test rejects the folder itself. Any
        /// exception from GetFullPath, such as one for bad characters, gives false.
        /// </summary>
        private static bool IsWithinFolder(string folder, string target)
        {
            try
            {
                string root = Path.GetFullPath(folder + @"\");
                string full = Path.GetFullPath(target);
                return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void Up_Run(string type, string File_ID)
        {
            // When the open folder ID is "B_0" the disk type is "backup". This value is taken
            // before the dialog opens and is captured by the task.
            string DiskType = MainPageVM.FileIDNow == "B_0" ? "backup" : MainPageVM.DiskType;
            // Only the type strings for a file and a folder do anything; any other value returns
            // without a dialog.
            if (type == "文件")
            {
                CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                dialog.IsFolderPicker = false;
                dialog.Title = "选择文件";
                dialog.Multiselect = true;
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    // The network check runs only after the user confirms the selection, and it
                    // stops the upload before any task starts.
                    if (!WindowAPIServe.PingIp())
                    {
                        MessageBox.Show("网络链接出错");
                        return;
                    }
                    List<string> names = new List<string>();
                    foreach (var name in dialog.FileNames)
                        names.Add(name);
                    Task task = new Task(() =>
                    {
                        LoadPageControl.Get_Up_Load_List(names, File_ID, DiskType);
                    });
                    task.Start();

                }
            }
            else if (type == "文件夹")
            {
                CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                dialog.IsFolderPicker = true;
                dialog.Title = "选择文件夹";
                dialog.Multiselect = true;
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    if (!WindowAPIServe.PingIp())
                    {
                        MessageBox.Show("网络链接出错");
                        return;
                    }
                    List<string> names = new List<string>();
                    foreach (var name in dialog.FileNames)
                        names.Add(name);
                    Task task = new Task(() =>
                        {
                            UpLoad_Folder_Run(names, File_ID, DiskType);
                        });
                    task.Start();
                }
            }
        }

        /// <summary>
        /// UpLoadFolderRun.Tag counts running folder uploads. It is raised here and lowered at the
        /// end. Both are done on the UI thread because Tag belongs to a UI element, each read and
        /// write in one dispatcher call, so two folder uploads cannot lose each other's change.
        /// </summary>
        public static void UpLoad_Folder_Run(List<string> FileNames, string FatherID, string DiskType)
        {
            int running = 0;
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    running = int.Parse(MainWindow.LP.UpLoadFolderRun.Tag.ToString()) + 1;
                    MainWindow.LP.UpLoadFolderRun.Tag = running;
                }));
            }
            catch (Exception)
            {
                // If the counter cannot be raised, for example when Tag is not a number, the
                // method returns before any work and leaves the counter unchanged.
                return;
            }

            List<DirectoryInfo> dirs = new List<DirectoryInfo>();
            foreach (var name in FileNames)
            {
                DirectoryInfo dir = new DirectoryInfo(name);
                dirs.Add(dir);
            }
            foreach (var dir in dirs)
            {
                // The parent path loses the folder name and then its trailing separator, so
                // "C:\a\Docs" gives "C:\a".
                string father = dir.FullName.Remove(dir.FullName.Length - dir.Name.Length, dir.Name.Length);
                father = father.Remove(father.Length - 1, 1);
                List<File_Info_Model> FIM_List = new List<File_Info_Model>();

                File_Info_Model FIM = new File_Info_Model();
                FIM.DisplayIco = "pack://application:,,,/valrarex;component/Resources/Main文件夹.png";
                FIM.File_Name = dir.Name;
                // A null File_Ext marks a folder in the later steps. FileInfo.Extension gives ""
                // for a file with no extension, so such files still count as files.
                FIM.File_Ext = null;
                FIM.Local_Address = dir.FullName;
                FIM_List.Add(FIM);

                foreach (var f in dir.GetFiles())
                {
                    File_Info_Model fim = new File_Info_Model();
                    fim.DisplayIco = ServeCloud.Get_Image("file", f.Extension);
                    fim.File_Name = f.Name;
                    fim.File_Ext = f.Extension;
                    fim.Local_Address = f.FullName;
                    fim.File_Size = f.Length;
                    FIM_List.Add(fim);
                }
                ScanFolder SF = new ScanFolder();
                SF.Get_All_File_Info_Model(dir.GetDirectories().ToList(), ref FIM_List);
                List<string> Folders = new List<string>();
                foreach (File_Info_Model fim in FIM_List)
                {
                    // Paths become server form relative to the parent, so "C:\a\Docs\x.txt"
                    // becomes "/Docs/x.txt". Replace drops every occurrence of the parent text,
                    // not only the prefix.
                    fim.Local_Address = fim.Local_Address.Replace(father, "");
                    fim.Local_Address = fim.Local_Address.Replace('\\', '/');
                    if (fim.File_Ext == null)
                        Folders.Add(fim.Local_Address);
                }

                ServeRespone SR = ServeCloud.Creat_Folder(FatherID, Folders, "cloud");

                if (SR.Status_Code != "200")
                {
                    ServeCloud.ExceptionMessage(SR, null);
                    // A failure stops the trees that remain as well. The counter is still lowered
                    // below.
                    break;
                }
                // Each returned folder is matched to a model by relative path, and the first match
                // takes its number as File_ID.
                foreach (Dictionary<string, object> d in SR.Entity as ArrayList)
                {
                    foreach (File_Info_Model fim in FIM_List)
                        if (d["name"].ToString() == fim.Local_Address)
                        {
                            fim.File_ID = d["number"].ToString();
                            break;
                        }
                }
                foreach (File_Info_Model fim in FIM_List)
                {
                    if (fim.File_Ext != null)
                    {
                        // A file's parent path is its path minus "/" and the name, so
                        // "/Docs/x.txt" gives "/Docs". The folder with that path supplies
                        // Father_ID, and a file with no match keeps null and is never queued.
                        foreach (File_Info_Model parent in FIM_List)
                            if (fim.Local_Address.Remove(fim.Local_Address.Length - fim.File_Name.Length - 1) == parent.Local_Address)
                                fim.Father_ID = parent.File_ID;
                    }
                }
                foreach (File_Info_Model fim in FIM_List)
                {
                    // Absolute Windows paths are rebuilt for the upload, so "C:\a" and
                    // "/Docs/x.txt" give "C:\a\Docs\x.txt".
                    fim.Local_Address = (father + fim.Local_Address).Replace('/', '\\');
                }
                // Entries are grouped by parent ID so that each Get_Up_Load_List call uploads the
                // files of one server folder.
                Dictionary<string, List<string>> Folder_List = new Dictionary<string, List<string>>();
                foreach (File_Info_Model fim in FIM_List)
                    if (fim.Father_ID != null)
                    {
                        if (Folder_List.ContainsKey(fim.Father_ID))
                            Folder_List[fim.Father_ID].Add(fim.Local_Address);
                        else
                            Folder_List.Add(fim.Father_ID, new List<string> { fim.Local_Address });
                    }

                foreach (KeyValuePair<string, List<string>> group in Folder_List)
                {
                    LoadPageControl.Get_Up_Load_List(group.Value, group.Key, DiskType);
                }
            }

            // Errors while lowering the counter are ignored.
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    running = int.Parse(MainWindow.LP.UpLoadFolderRun.Tag.ToString()) - 1;
                    MainWindow.LP.UpLoadFolderRun.Tag = running;
                }));
            }
            catch (Exception)
            { }
        }

        public static ServeRespone Search(File_Info_Model Open_fim, string Is_rec, string DiskType, string Category, string SearchStr, string Offset, string Limit)
        {
            // The search flag is passed as false. Is_rec has no effect on the call.
            return ServeCloud.SearchResource(Open_fim, DiskType, Category, SearchStr, false, Offset, Limit);
        }

        public static ServeRespone DeleteShareList(List<ShareModel> LSM)
        {
            // The first element decides which delete call the whole list goes to, so an empty list
            // throws ArgumentOutOfRangeException.
            if (LSM[0].IsForMeShare)
                return ServeCloud.ShareFMDelete(LSM);
            else
                return ServeCloud.ShareDelete(LSM);
        }

        public static ServeRespone FileDetails(File_Info_Model FIM)
        {
            // Anything that is not a folder is queried as "file", whatever its Type.
            return ServeCloud.GetResourceInfo(FIM.File_ID, FIM.Type == "folder" ? "folder" : "file", true);
        }
    }
}
