/*
 * Keeps the transfer counts for each category and sends every change three ways: to the matching
 * left-side button's LoadCount, to bound views through PropertyChanged, and directly into controls
 * reached through MainWindow.LP. Every count setter also recomputes AllLoadCount from the backup,
 * download and upload counts. That setter updates the badge text and visibility under
 * MainWindow.MVM.MWTopLoad. UI updates go through Application.Current.Dispatcher.Invoke, and any
 * exception there is caught and dropped, after the count has already been stored and announced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using valrarex.Models;
using valrarex.Properties;

namespace valrarex.ViewModels
{
    /// <summary>
    /// 传输页面的VM
    /// </summary>
    public  class LoadPageVM:INotifyPropertyChanged
    {
        private List<MainLeftBtnModel> leftBtn= new List<MainLeftBtnModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds the buttons in the order upload, download, backup, finished, which is also their
        /// order in LeftBtn. The backup button is added but collapsed. The count setters write to
        /// these buttons, so no count can be set before the constructor has run. Each icon is
        /// parsed from geometry text in the resources.
        /// </summary>
        public LoadPageVM()
        {
            UpBtn = new MainLeftBtnModel(Geometry.Parse(Resources.MainTopBtn_上传), "正在上传");
            LeftBtn.Add(UpBtn);
            DownBtn = new MainLeftBtnModel(Geometry.Parse(Resources.MainTopBtn_下载), "正在下载");
            LeftBtn.Add(DownBtn);
            BackupBtn = new MainLeftBtnModel(Geometry.Parse(Resources.MainTopBtn_备份设置), "备份任务");
            BackupBtn.IsVis = Visibility.Collapsed;
            LeftBtn.Add(BackupBtn);         
            OverBtn = new MainLeftBtnModel(Geometry.Parse(Resources.MainPagLeftIco_全部文件), "传输完成");
            LeftBtn.Add(OverBtn);


        }




        /// <summary>
        /// 上传全暂停是否可见
        /// </summary>
        private string upAllPause;
        /// <summary>
        /// The pause-all and pause-count properties only store their value and raise
        /// PropertyChanged with their own name. Nothing in this class reads them.
        /// </summary>
        public string UpAllPause { get => upAllPause;
            set { upAllPause = value;
                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("UpAllPause")); }
            } }
        /// <summary>
        /// 决定上传是否可见
        /// </summary>
        private int upPauseCount;
        public int UpPauseCount {
            get { return upPauseCount; }
            set {
                upPauseCount = value;
                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("UpPauseCount")); }
            }
        }


        /// <summary>
        /// 下载全暂停是否可见
        /// </summary>
        private string downAllPause;
        public string DownAllPause
        {
            get { return downAllPause; }
            set
            {
                downAllPause = value;
                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("DownAllPause")); }
            }
        }
        /// <summary>
        /// 决定下载是否可见
        /// </summary>
        private int downPauseCount;
        public int DownPauseCount
        {
            get { return downPauseCount; }
            set
            {
                downPauseCount = value;
                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("DownPauseCount")); }
            }
        }


        /// <summary>
        /// 备份全暂停是否可见
        /// </summary>
        private string backupsAllPause;
        public string BackupsAllPause
        {
            get { return backupsAllPause; }
            set
            {
                backupsAllPause = value;
                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("BackupsAllPause")); }
            }
        }
        /// <summary>
        /// 决定备份是否可见
        /// </summary>
        private int backupsPauseCount;
        public int BackupsPauseCount
        {
            get { return backupsPauseCount; }
            set
            {
                backupsPauseCount = value;
                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("BackupsPauseCount")); }
            }
        }

        /// <summary>
        /// 左侧可选按钮的集合
        /// </summary>
        public List<MainLeftBtnModel> LeftBtn
        {
            // Replacing the list does not change UpBtn, DownBtn, BackupBtn or OverBtn, which the
            // count setters keep writing to.
            get { return leftBtn; }
            set { leftBtn = value; }
        }

        private long downLoadCount=0;
        /// <summary>
        /// 下载量
        /// </summary>
        public long DownLoadCount
        {
            get
            {
                return downLoadCount;
            }

            set
            {
                downLoadCount = value;
                DownBtn.LoadCount = value;

                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("DownLoadCount")); }

                // Sums the backup, download and upload fields after this value is stored. With 2
                // uploads, 0 backups and now 3 downloads, AllLoadCount becomes 5.
                AllLoadCount = backupsLoadCount + downLoadCount + upLoadCount;

                try
                {
                    // At zero the download delete and pause controls are hidden; otherwise they
                    // are shown. If the first Invoke fails, the second is skipped, and the stored
                    // count is not rolled back.
                    if (downLoadCount == 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.DownLoad_Delete.Visibility = Visibility.Hidden));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.DownLoad_Pause.Visibility = Visibility.Hidden));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.DownLoad_Delete.Visibility = Visibility.Visible));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.DownLoad_Pause.Visibility = Visibility.Visible));
                    }
                    }
                catch (Exception ex)
                {
                }

            }
        }

        private long upLoadCount = 0;
        /// <summary>
        /// 上传量
        /// </summary>
        public long UpLoadCount
        {
            get
            {
                return upLoadCount;
            }

            set
            {
                upLoadCount = value;
                UpBtn.LoadCount = value;

                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("UpLoadCount")); }

                AllLoadCount = backupsLoadCount + downLoadCount + upLoadCount;

                try
                {
                    // Same pattern as downloads, for the upload delete and pause controls.
                    if (upLoadCount == 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.Upload_Delete.Visibility = Visibility.Hidden));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.UpLoad_Pause.Visibility = Visibility.Hidden));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.Upload_Delete.Visibility = Visibility.Visible));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.UpLoad_Pause.Visibility = Visibility.Visible));
                    }
                   }
                catch (Exception ex)
                {
                }

            }
        }

        private long overLoadCount = 0;
        /// <summary>
        /// 完成量
        /// </summary>
        public long OverLoadCount
        {
            get
            {
                return overLoadCount ;
            }

            set
            {
                overLoadCount=value;
                OverBtn.LoadCount = value;

                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("OverLoadCount")); }

                // The finished count is not part of the sum, so setting OverLoadCount only
                // announces the current total again. With 2 uploads and 3 downloads, setting it to
                // 7 leaves AllLoadCount at 5.
                AllLoadCount = backupsLoadCount + downLoadCount + upLoadCount;

                try
                {
                    // Finished transfers have only a delete control to show or hide.
                    if (overLoadCount == 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.OverLoadDelete.Visibility = Visibility.Hidden));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.OverLoadDelete.Visibility = Visibility.Visible));
                    }
                   }
                catch (Exception ex)
                {
                }
            }
        }
        private long backupsLoadCount = 0;
        /// <summary>
        /// 备份量
        /// </summary>
        public long BackupsLoadCount
        {
            get
            {
                return backupsLoadCount;
            }

            set
            {
                backupsLoadCount = value;

                BackupBtn.LoadCount = value;

                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("BackupsLoadCount")); }

                // Backups count toward the total even though their button is collapsed.
                AllLoadCount = backupsLoadCount + downLoadCount + upLoadCount;

                try
                {
                    if (backupsLoadCount == 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.BackupsLoad_Delete.Visibility = Visibility.Hidden));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.BackupsLoad_Pause.Visibility = Visibility.Hidden));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.BackupsLoad_Delete.Visibility = Visibility.Visible));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.BackupsLoad_Pause.Visibility = Visibility.Visible));
                    }
                   }
                catch (Exception ex)
                {
                }

            }
        }


        /// <summary>
        /// Each button is assigned once in the constructor. Replacing one changes which object
        /// later counts write to, but not the entry in LeftBtn.
        /// </summary>
        public MainLeftBtnModel UpBtn { get; set; }
        public MainLeftBtnModel DownBtn { get; set; }
        public MainLeftBtnModel OverBtn { get; set; }
        public MainLeftBtnModel BackupBtn { get; set; }


        private long allLoadCount = 0;
        /// <summary>
        /// 总数
        /// </summary>
        public long AllLoadCount
        {
            get { return allLoadCount; }
            set
            {
                allLoadCount = value;

                if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("AllLoadCount")); }

                try
                {
                    // A positive total writes its text to the top badge and shows the badge. At
                    // zero the text becomes "0" and the badge is hidden. Example: counts of 2, 3
                    // and 0 show "5"; dropping all three to 0 gives "0", hidden.
                    if (allLoadCount > 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.MVM.MWTopLoad.LoadMessage = allLoadCount.ToString()));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.MVM.MWTopLoad.LoadMessageVis = Visibility.Visible));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.MVM.MWTopLoad.LoadMessage = allLoadCount.ToString()));
                        Application.Current.Dispatcher.Invoke(new Action(() => MainWindow.MVM.MWTopLoad.LoadMessageVis = Visibility.Hidden));
                    }

                }
                catch (Exception ex)
                {

                }
            }
        }

    }
}
