/*
 * Bindable pair of double sizes: setting Width or Height stores the value and raises
 * PropertyChanged with the matching property name for any subscribed listener.
 */
namespace valrarex.View
{
    public class MessageModel : System.ComponentModel.INotifyPropertyChanged
    {
        private double width;
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                // The event is raised on every set, even when the new value equals the old one;
                // with no subscribers the null check skips it.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this,
                        new System.ComponentModel.PropertyChangedEventArgs(
                            "Width"));
                }
            }
        }
        private double height;
        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this,
                        new System.ComponentModel.PropertyChangedEventArgs(
                            "Height"));
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
