using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using valrarex.Models;
using valrarex.Serves;

namespace valrarex.Serves
{
    public class ScanFolder
    {
        //获取给定目录下所有文件与文件夹信息，并存入File_Info Model
        public void Get_All_File_Info_Model(List<DirectoryInfo> ExpList, ref List<File_Info_Model> L_Fim)
        {
            // Each root folder is appended itself, then its tree breadth-first; entries are
            // appended to L_Fim, which is never cleared here.
            foreach (DirectoryInfo Item in ExpList)
            {
                //添加自己
                File_Info_Model Fim = new File_Info_Model();
                Fim.Local_Address = Item.FullName;
                Fim.DisplayIco = ServeCloud.Get_Image("folder", "");
                Fim.Type = "";
                Fim.File_Name = Item.Name;
                Fim.File_Size = 0;
                Fim.File_Hash = "";
                Fim.File_Ext = null;
                Fim.Last_Alter_Time = "";
                Fim.Disk_Type = "UpLoad";
                L_Fim.Add(Fim);
                List<DirectoryInfo> List_DTF = new List<DirectoryInfo>();
                List_DTF.Add(Item);
                // List_DTF works as a FIFO queue: the head's subfolders are listed before its
                // files, then the head is removed.
                while (List_DTF.Count != 0)
                {
                    DirectoryInfo[] D_Info = List_DTF[0].GetDirectories();
                    foreach (DirectoryInfo Item2 in D_Info)
                    {
                        //添加文件夹
                        File_Info_Model Fim2 = new File_Info_Model();
                        Fim2.Local_Address = Item2.FullName;
                        Fim2.DisplayIco = ServeCloud.Get_Image("folder", "");
                        Fim2.Type = "";
                        Fim2.File_Name = Item2.Name;
                        Fim2.File_Size = 0;
                        Fim2.File_Hash = "";
                        Fim2.File_Ext = null;
                        Fim2.Last_Alter_Time = "";
                        Fim2.Disk_Type = "UpLoad";
                        L_Fim.Add(Fim2);
                        // Every subfolder gets an entry, but only non-empty ones are queued for
                        // further scanning.
                        if (Item2.GetDirectories().LongCount() > 0 || Item2.GetFiles().LongCount() > 0)
                            List_DTF.Add(Item2);
                    }
                    FileInfo[] F_Info = List_DTF[0].GetFiles();
                    foreach (FileInfo Item3 in F_Info)
                    {
                        // Skips every file with the Hidden flag, whatever its other flags.
                        if ((Item3.Attributes & FileAttributes.Hidden) != 0)
                            continue;
                        File_Info_Model Fim3 = new File_Info_Model();
                        Fim3.File_ID = Item3.FullName;
                        // The icon key is the text after the last dot; a name without a dot passes
                        // the whole name.
                        Fim3.DisplayIco = ServeCloud.Get_Image("file", Item3.Name.Split('.')[Item3.Name.Split('.').Length - 1]);
                        Fim3.Type = "";
                        Fim3.File_Name = Item3.Name;
                        Fim3.File_Size = Item3.Length;
                        Fim3.ReadOnly = Item3.IsReadOnly;
                        Fim3.File_Ext = Item3.Extension;
                        Fim3.Local_Address = Item3.FullName;
                        Fim3.Disk_Type = "UpLoad";
                        L_Fim.Add(Fim3);
                    }
                    List_DTF.Remove(List_DTF[0]);
                }
            }
        }
    }
}
