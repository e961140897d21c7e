/*
 * View model for a left-side navigation button: icon geometry, label, ID, icon size, a task count
 * and a visibility. Only LoadCount and IsVis raise PropertyChanged, so later changes to the other
 * values reach no binding.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace valrarex.Models
{
    public class MainLeftBtnModel : INotifyPropertyChanged
    {
        private Geometry mainLeftIco;
        /// <summary>
        /// Public field defaulting to true with no notification; none of the constructors set it.
        /// </summary>
        public Boolean Handle = true;
        private double _imgHeigth;
        private double _imgWidth;
        private string mainLeftName;
        private string mainLeftID;
        private long loadCount;
        /// <summary>
        /// Visible by default, so a button shows until IsVis is changed.
        /// </summary>
        private Visibility _isVis = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;
        public Geometry MainLeftIco
        {
            get => mainLeftIco;
            set
            {
                // Geometry defines no value equality, so this check compares references.
                if (mainLeftIco != value)
                {
                    mainLeftIco = value;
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

        public string MainLeftName
        {
            get => mainLeftName;
            set
            {
                if (mainLeftName != value)
                {
                    mainLeftName = value;
                }
            }
        }

        public string MainLeftID
        {
            get => mainLeftID;
            set
            {
                if (mainLeftID != value)
                {
                    mainLeftID = value;
                }
            }
        }

        /// <summary>
        /// Raised only on an actual change, so setting the same count repeatedly causes no view
        /// refresh.
        /// </summary>
        public long LoadCount
        {
            get => loadCount;

            set
            {
                if (loadCount != value)
                {
                    loadCount = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoadCount"));
                }
            }
        }

        public Visibility IsVis
        {
            get { return _isVis; }
            // Unlike LoadCount, notifies even when the value is unchanged.
            set { _isVis=value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVis")); }
        }
        public MainLeftBtnModel()
        {
        }

        /// <summary>
        /// Leaves the ID null and both image sizes at 0, unlike the longer constructor, whose sizes
        /// default to 10.
        /// </summary>
        public MainLeftBtnModel(Geometry MainLeftIco, string MainLeftName)
        {
            this.MainLeftIco = MainLeftIco;
            this.MainLeftName = MainLeftName;
        }

        public MainLeftBtnModel(Geometry MainLeftIco, string MainLeftName,string MainLeftID, double imgHeigth = 10, double imgWidth = 10)
        {
            this.MainLeftIco = MainLeftIco;
            this.MainLeftName = MainLeftName;
            this.MainLeftID = MainLeftID;
            this.imgHeigth = imgHeigth;
            this.imgWidth = imgWidth;
        }
    }
}
