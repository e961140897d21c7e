using System.ComponentModel;

namespace valrarex.Models
{
    /// <summary>
    /// 全选框的选中状态。
    /// </summary>
    public class ISC : INotifyPropertyChanged
    {
        private bool isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public ISC(bool isChecked)
        {
            this.isChecked = isChecked;
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
    }
}
