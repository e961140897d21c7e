/*
 * Holds the three top-bar buttons of the main window, each a MWTopBtn created in the constructor
 * with a label and hidden visibility. Nothing in the class raises PropertyChanged, so bindings see
 * whichever instances exist when they read the properties.
 */
using System.ComponentModel;
using valrarex.Models;

namespace valrarex.ViewModels
{
    public class MainVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private MWTopBtn mwTopCloud;
        public MWTopBtn MWTopCloud
        {
            get
            {
                return mwTopCloud;
            }
            set
            {
                // A value that is not different from the current one, as judged by !=, is ignored.
                if (mwTopCloud != value)
                {
                    mwTopCloud = value;
                }
            }
        }
        private MWTopBtn mwTopBackups;
        public MWTopBtn MWTopBackups
        {
            get
            {
                return mwTopBackups;
            }
            set
            {
                if (mwTopBackups != value)
                {
                    mwTopBackups = value;
                }
            }
        }
        private MWTopBtn mwTopLoad;
        public MWTopBtn MWTopLoad
        {
            get
            {
                return mwTopLoad;
            }
            set
            {
                if (mwTopLoad != value)
                {
                    mwTopLoad = value;
                }
            }
        }
        public MainVM()
        {
            // The fields are assigned directly here, bypassing the setters; the labels read "my
            // cloud drive", "backup folder" and "transfer list".
            mwTopCloud = new MWTopBtn("我的云盘", System.Windows.Visibility.Hidden, null);
            mwTopBackups = new MWTopBtn("备份文件夹", System.Windows.Visibility.Hidden, null);
            mwTopLoad = new MWTopBtn("传输列表", System.Windows.Visibility.Hidden, null);
        }
    }
}
