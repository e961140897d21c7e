using System.ComponentModel;
using System.Windows;

namespace valrarex.Models
{
    /// <summary>
    /// 可分享的群组（或用户）。
    /// </summary>
    public class GroupModel : INotifyPropertyChanged
    {
        private bool isChecked;
        private Visibility isVisibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Group_Name { get; set; }
        public string Group_Number { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        /// <summary>按名称筛选时隐藏不符合的项</summary>
        public Visibility IsVisibility
        {
            get => isVisibility;
            set
            {
                isVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibility"));
            }
        }
    }
}
