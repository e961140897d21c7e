using System.Collections.ObjectModel;
using System.ComponentModel;

namespace valrarex.Models
{
    /// <summary>
    /// 文件夹选择树中的一个节点。
    /// </summary>
    public class CloudTreeItemModel : INotifyPropertyChanged
    {
        private bool isCheck;
        private bool isEx;
        private ObservableCollection<CloudTreeItemModel> nodes;

        public event PropertyChangedEventHandler PropertyChanged;

        public string File_ID { get; set; }
        public string Parent_ID { get; set; }
        public string File_Name { get; set; }
        public string Type { get; set; }
        public string DisplayIco { get; set; }
        public string Disk_Type { get; set; }

        /// <summary>子文件夹，首次读取时创建</summary>
        public ObservableCollection<CloudTreeItemModel> Nodes
        {
            get
            {
                if (nodes == null)
                {
                    nodes = new ObservableCollection<CloudTreeItemModel>();
                }
                return nodes;
            }
        }

        /// <summary>选中</summary>
        public bool IsCheck
        {
            get => isCheck;
            set
            {
                isCheck = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCheck"));
            }
        }

        /// <summary>展开</summary>
        public bool IsEx
        {
            get => isEx;
            set
            {
                isEx = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEx"));
            }
        }
    }
}
