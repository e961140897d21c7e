using System.ComponentModel;
using System.Windows;

namespace valrarex.Models
{
    /// <summary>
    /// 地址栏中的一项。设置 PathWidth（布局后的宽度）时触发 pathHandler。
    /// </summary>
    public class AddressItemModel : INotifyPropertyChanged
    {
        private double pathWidth;
        private Visibility isVis = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PathLoadedHandler pathHandler;

        public string AddressBtnName { get; set; }
        public string File_ID { get; set; }

        public double PathWidth
        {
            get => pathWidth;
            set
            {
                pathWidth = value;
                pathHandler?.Invoke(this, new PathLoadedEventArgs(value));
            }
        }

        /// <summary>放不下而移到左侧更多列表时为 Collapsed</summary>
        public Visibility IsVis
        {
            get => isVis;
            set
            {
                isVis = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVis"));
            }
        }
    }
}
