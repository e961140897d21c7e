/*
 * View model for a top-bar button with icon geometry, name, icon size and a boolean flag. The name
 * and the flag notify bound views on an actual change, while icon and size values are stored
 * without notification.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace valrarex.Models
{
    public class MainTopBtnModel : INotifyPropertyChanged
    {
        private Geometry mainTopIco;

        public event PropertyChangedEventHandler PropertyChanged;

        private double _imgHeigth;
        private double _imgWidth;

        private string mainTopName;

        private bool topBtnIsE;

        public Geometry MainTopIco
        {
            get => mainTopIco;
            set
            {
                // Reference comparison, since Geometry defines no value equality.
                if (mainTopIco != value)
                {
                    mainTopIco = value;
                }
            }
        }

        public double imgHeigth
        {
            get { return _imgHeigth; }
            set
            {
                if (_imgHeigth != value)
                {
                    _imgHeigth = value;
                }
            }
        }

        public double imgWidth
        {
            get { return _imgWidth; }
            set
            {
                if (_imgWidth != value)
                {
                    _imgWidth = value;
                }
            }
        }

        public string MainTopName
        {
            get => mainTopName;
            set
            {
                if (mainTopName != value)
                {
                    mainTopName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MainTopName"));
                }
            }
        }

        /// <summary>
        /// Equal values are ignored, so setting the flag to its current value raises nothing.
        /// </summary>
        public bool TopBtnIsE
        {
            get => topBtnIsE;
            set
            {
                if (topBtnIsE != value)
                {
                    topBtnIsE = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TopBtnIsE"));
                }
            }
        }

        public MainTopBtnModel()
        {
        }

        /// <summary>
        /// Image width and height default to 10 when omitted. The parameterless constructor leaves
        /// them at 0 and the name null.
        /// </summary>
        public MainTopBtnModel(Geometry MainTopIco, string MainTopName, bool TopBtnIsE, double imgHeigth = 10, double imgWidth = 10)
        {
            this.MainTopIco = MainTopIco;
            this.MainTopName = MainTopName;
            this.TopBtnIsE = TopBtnIsE;
            this.imgHeigth = imgHeigth;
            this.imgWidth = imgWidth;
        }
    }
}
