/*
 * Flattens one or more folder trees into File_Info_Model entries appended to the caller's list,
 * each marked as an upload item. Each root is added first, then walked breadth-first with List_DTF
 * acting as a queue. For the head folder, its subfolders are recorded, then its non-hidden files,
 * and then the head is removed. Folder entries carry a folder icon and zero size; file entries
 * carry size, read-only flag, extension and an icon chosen by extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using valrarex.Models;

namespace valrarex.Serves
{
    public class ScanFolder
    {
        //获取给定目录下所有文件与文件夹信息，并存入File_Info Model
        public void Get_All_File_Info_Model(List<DirectoryInfo> ExpList, ref List<File_Info_Model> L_Fim)
        {
            // Entries are only appended, never cleared, so anything already in L_Fim stays in
            // front of the new entries.
            foreach (DirectoryInfo rootFolder in ExpList)
            {
                //添加自己
                File_Info_Model Fim = new File_Info_Model();
                Fim.Local_Address = rootFolder.FullName;
                Fim.DisplayIco = ServeCloud.Get_Image("folder", "");
                Fim.Type = "";
                Fim.File_Name = rootFolder.Name;
                Fim.File_Size = 0;
                Fim.File_Hash = "";
                Fim.File_Ext = null;
                Fim.Last_Alter_Time = "";
                Fim.Disk_Type = "UpLoad";
                L_Fim.Add(Fim);
                List<DirectoryInfo> List_DTF = new List<DirectoryInfo>();
                List_DTF.Add(rootFolder);
                while (List_DTF.Count != 0)
                {
                    DirectoryInfo[] D_Info = List_DTF[0].GetDirectories();
                    foreach (DirectoryInfo subFolder in D_Info)
                    {
                        //添加文件夹
                        File_Info_Model Fim2 = new File_Info_Model();
                        Fim2.Local_Address = subFolder.FullName;
                        Fim2.DisplayIco = ServeCloud.Get_Image("folder", "");
                        Fim2.Type = "";
                        Fim2.File_Name = subFolder.Name;
                        Fim2.File_Size = 0;
                        Fim2.File_Hash = "";
                        Fim2.File_Ext = null;
                        Fim2.Last_Alter_Time = "";
                        Fim2.Disk_Type = "UpLoad";
                        L_Fim.Add(Fim2);
                        // Only subfolders that hold something are queued, so an empty folder is
                        // listed but never opened.
                        if (subFolder.GetDirectories().LongCount() > 0 || subFolder.GetFiles().LongCount() > 0)
                            List_DTF.Add(subFolder);
                    }
                    FileInfo[] F_Info = List_DTF[0].GetFiles();
                    foreach (FileInfo file in F_Info)
                    {
                        // Skips every file with the Hidden flag, whatever its other flags.
                        if ((file.Attributes & FileAttributes.Hidden) != 0)
                            continue;
                        File_Info_Model Fim3 = new File_Info_Model();
                        Fim3.File_ID = file.FullName;
                        // The icon key is the text after the last dot: "a.tar.gz" gives "gz", and
                        // a name without a dot gives the whole name.
                        Fim3.DisplayIco = ServeCloud.Get_Image("file", file.Name.Split('.')[file.Name.Split('.').Length - 1]);
                        Fim3.Type = "";
                        Fim3.File_Name = file.Name;
                        Fim3.File_Size = file.Length;
                        Fim3.ReadOnly = file.IsReadOnly;
                        Fim3.File_Ext = file.Extension;
                        Fim3.Local_Address = file.FullName;
                        Fim3.Disk_Type = "UpLoad";
                        L_Fim.Add(Fim3);
                    }
                    // Removing the head only after its subfolders are queued keeps the walk
                    // breadth-first; subfolders are not filtered by the Hidden flag, only files
                    // are.
                    List_DTF.Remove(List_DTF[0]);
                }
            }
        }
    }
}
