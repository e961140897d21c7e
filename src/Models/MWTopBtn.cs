/*
 * View model for a top-bar button that can show a load message. The message text and its
 * visibility notify bound views only when they actually change, while the button name is stored
 * silently.
 */
using System.ComponentModel;
using System.Windows;

namespace valrarex.Models
{
    public class MWTopBtn : INotifyPropertyChanged
    {
        private string mwTopBtnName;

        private Visibility loadMessageVis;

        private string loadMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Not notified, so a rename after binding is not picked up by the view.
        /// </summary>
        public string MWTopBtnName
        {
            get => mwTopBtnName;
            set
            {
                if (mwTopBtnName != value)
                {
                    mwTopBtnName = value;
                }
            }
        }

        public Visibility LoadMessageVis
        {
            get => loadMessageVis;
            set
            {
                if (loadMessageVis != value)
                {
                    loadMessageVis = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoadMessageVis"));
                }
            }
        }

        public string LoadMessage
        {
            get => loadMessage;
            set
            {
                if (loadMessage != value)
                {
                    loadMessage = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoadMessage"));
                }
            }
        }

        public MWTopBtn()
        {
        }

        /// <summary>
        /// Runs through the property setters. At construction no handler is attached yet, so no
        /// event reaches a view.
        /// </summary>
        public MWTopBtn(string MWTopBtnName, Visibility LoadMessageVis, string LoadMessage)
        {
            this.MWTopBtnName = MWTopBtnName;
            this.LoadMessageVis = LoadMessageVis;
            this.LoadMessage = LoadMessage;
        }
    }
}
