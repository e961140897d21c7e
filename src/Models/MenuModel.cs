/*
 * Holds the icon geometry and name of one menu entry, both set through the single constructor. The
 * setters assign only when the new value differs and raise no change event, so a view reads the
 * values as they stand when it binds.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace valrarex.Models
{
    public class MenuModel : INotifyPropertyChanged
    {
        private Geometry menuIco;

        public event PropertyChangedEventHandler PropertyChanged;

        public Geometry MenuIco
        {
            get => menuIco;
            set
            {
                if (menuIco != value)
                {
                    menuIco = value;
                }
            }
        }

        private string menuName;

        public string MenuName
        {
            get => menuName;
            set
            {
                if (menuName != value)
                {
                    menuName = value;
                }
            }
        }

        public MenuModel(Geometry MenuIco, string MenuName)
        {
            this.MenuIco = MenuIco;
            this.MenuName = MenuName;
        }
    }
}
