using System.Collections.Generic;
using System.ComponentModel;
using valrarex.ViewModels;

namespace valrarex.Models
{
    /// <summary>
    /// 云盘中的一个文件或文件夹。IsChecked 的设置同时维护主页面的选中列表 MainPageVM.IsChecks。
    /// </summary>
    public class File_Info_Model : INotifyPropertyChanged
    {
        private string file_ID;
        private string file_Name;
        private string type;
        private string displayIco;
        private string local_Address;
        private long file_Size;
        private string file_Size_Display;
        private string last_Alter_Time;
        private bool isLock;
        private bool isChecked;
        private bool isShareChecked;
        private bool is_Share;
        private string transcode_Status;
        private string preViewUrl;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string File_ID
        {
            get => file_ID;
            set { file_ID = value; OnPropertyChanged("File_ID"); }
        }
        public string Father_ID { get; set; }
        public string Root_ID { get; set; }
        /// <summary>显示名，含扩展名</summary>
        public string File_Name
        {
            get => file_Name;
            set { file_Name = value; OnPropertyChanged("File_Name"); }
        }
        /// <summary>不含扩展名的名称</summary>
        public string File_T_Name { get; set; }
        public string File_Ext { get; set; }
        /// <summary>folder，或文件的类别 document/image/video/music/other</summary>
        public string Type
        {
            get => type;
            set { type = value; OnPropertyChanged("Type"); }
        }
        /// <summary>cloud/backup/recycle</summary>
        public string Disk_Type { get; set; }
        public long File_Size
        {
            get => file_Size;
            set { file_Size = value; OnPropertyChanged("File_Size"); }
        }
        public string File_Size_Display
        {
            get => file_Size_Display;
            set { file_Size_Display = value; OnPropertyChanged("File_Size_Display"); }
        }
        /// <summary>图标路径</summary>
        public string DisplayIco
        {
            get => displayIco;
            set { displayIco = value; OnPropertyChanged("DisplayIco"); }
        }
        public string Local_Address
        {
            get => local_Address;
            set { local_Address = value; OnPropertyChanged("Local_Address"); }
        }
        public string Cloud_Address { get; set; }
        public string Last_Alter_Time
        {
            get => last_Alter_Time;
            set { last_Alter_Time = value; OnPropertyChanged("Last_Alter_Time"); }
        }
        public string Lock_Reason { get; set; }
        public string Transcode_Status
        {
            get => transcode_Status;
            set { transcode_Status = value; OnPropertyChanged("Transcode_Status"); }
        }
        public string File_Hash { get; set; }
        public string PreViewUrl
        {
            get => preViewUrl;
            set { preViewUrl = value; OnPropertyChanged("PreViewUrl"); }
        }
        public bool IsLock
        {
            get => isLock;
            set { isLock = value; OnPropertyChanged("IsLock"); }
        }
        /// <summary>
        /// 选中时加入 MainPageVM.IsChecks，取消时移出。
        /// </summary>
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                if (value && !MainPageVM.IsChecks.Contains(this))
                {
                    MainPageVM.IsChecks.Add(this);
                }
                else if (!value)
                {
                    MainPageVM.IsChecks.Remove(this);
                }
                OnPropertyChanged("IsChecked");
            }
        }
        /// <summary>分享浏览中的选中</summary>
        public bool IsShareChecked
        {
            get => isShareChecked;
            set { isShareChecked = value; OnPropertyChanged("IsShareChecked"); }
        }
        /// <summary>下载完成后打开</summary>
        public bool IsDownOpen { get; set; }
        public bool Is_Share
        {
            get => is_Share;
            set { is_Share = value; OnPropertyChanged("Is_Share"); }
        }
        public bool is_History { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>可预览/编辑/播放的方式</summary>
        public string[] ReadOrEditOrPlay { get; set; }
        /// <summary>祖先文件夹编号，自上而下</summary>
        public List<string> PathNumberList { get; set; }

        /// <summary>
        /// 本项在列表中的位置（按 File_ID），不在列表中为 -1。
        /// </summary>
        public int ThisIndex(List<File_Info_Model> list)
        {
            return list.FindIndex(f => f.File_ID == File_ID);
        }
    }
}
