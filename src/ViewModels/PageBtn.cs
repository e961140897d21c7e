/*
 * Backs one paging button: PageNumber and _Parameter are plain properties, while the selection
 * state is exposed through PBtnSelected with change notification.
 */
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace valrarex.ViewModels
{
    public class PageBtn : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int PageNumber { get; set; }
        public Models._PageAsynParameter _Parameter { get; set; }
        bool isSelected = false;
        public bool PBtnSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                // Every assignment raises PropertyChanged, even when the value is unchanged.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PBtnSelected"));
            }
        }

    }
}
