/*
 * Holds the signed-in user's session tokens and expiry, profile details, storage usage and task
 * counters for binding. Storage amounts arrive as byte counts and are turned into GB text by
 * computed properties. Their setters also announce the derived names so bound text refreshes.
 * Counters notify on every set, while tokens, profile fields and expiry times are stored without
 * notification. Expires turns an absolute date into the milliseconds remaining relative to
 * ClientSystem.SystemTime.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace valrarex.Models
{
    public class UserModel : INotifyPropertyChanged
    {
        private string token;
        private string refresh_Token;
        private double expires;

        private DateTime expiresTime;
        private DateTime refreshExpiresTime;
        private string user_Number;
        private string userName;
        private string name;
        private string avatar;
        private string email;
        /// <summary>
        /// Byte counts as decimal, written through total_Space and used_Space so the derived GB
        /// text is announced.
        /// </summary>
        private decimal total_space;
        private decimal used_space;
        private int upLoadCount;
        private int downLoadCount;
        private string storage;
        private int backupsLoadCount;
        private Visibility uVis = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Token
        {
            get
            {
                return token;
            }

            set
            {
                token = value;
            }
        }

        public string Refresh_Token
        {
            get
            {
                return refresh_Token;
            }

            set
            {
                refresh_Token = value;
            }
        }

        /// <summary>
        /// The setter takes anything Convert.ToDateTime accepts and stores the milliseconds from
        /// ClientSystem.SystemTime to it: a time ten minutes later stores 600000, a past time a
        /// negative number. The getter returns that double, not a date, so a value that has been
        /// read cannot be written back.
        /// </summary>
        public object Expires
        {
            get
            {
                return expires;
            }

            set
            {
                // A string value is parsed with the current culture's date format.
                TimeSpan expiresTime = Convert.ToDateTime(value) - ClientSystem.SystemTime;
                expires = expiresTime.TotalMilliseconds;
            }
        }

        /// <summary>
        /// ExpiresTime and RefreshExpiresTime are independent of Expires; setting one does not
        /// update the other.
        /// </summary>
        public DateTime ExpiresTime
        {
            get
            {
                return expiresTime;
            }

            set
            {
                expiresTime = value;
            }
        }

        public DateTime RefreshExpiresTime
        {
            get
            {
                return refreshExpiresTime;
            }

            set
            {
                refreshExpiresTime = value;
            }
        }

        public string User_Number
        {
            get
            {
                return user_Number;
            }

            set
            {
                user_Number = value;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                userName = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        public bool IsRecUser { get; set; }

        public string Avatar
        {
            get
            {
                return avatar;
            }

            set
            {
                avatar = value;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }

            set
            {
                email = value;
            }
        }

        /// <summary>
        /// Visible by default and not notified.
        /// </summary>
        public Visibility UVis
        {
            get
            {
                return uVis;
            }

            set
            {
                uVis = value;
            }
        }

        /// <summary>
        /// 总共字节
        /// </summary>
        public decimal total_Space
        {
            get => total_space;
            // Also notifies Total_Space and Display_Space, which derive from this value.
            set
            {
                total_space = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("total_Space"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Total_Space"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Display_Space"));
            }
        }
        /// <summary>动态字节转换</summary>
        public string Total_Space => System.Math.Round(total_Space / 1073741824, 2).ToString() + "GB";

        public decimal used_Space
        {
            get => used_space;
            // Also notifies Used_Space and Display_Space, whose text depends on the used amount.
            set
            {
                used_space = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("used_Space"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Used_Space"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Display_Space"));
            }
        }

        /// <summary>
        /// Divides bytes by 1073741824 (2^30) and rounds to two places, with midpoints going to the
        /// even digit: 1610612736 gives "1.5GB" and 5368709120 gives "5GB". Total_Space uses the
        /// same formula. The number format follows the current culture.
        /// </summary>
        public string Used_Space => System.Math.Round(used_Space / 1073741824, 2).ToString() + "GB";

        /// <summary>
        /// Combines both, for example "1.5GB/5GB". It has no setter and is refreshed only because
        /// both byte setters raise its name.
        /// </summary>
        public string Display_Space => Used_Space + "/" + Total_Space;

        public string Gender { get; set; }

        /// <summary>
        /// UpLoadCount, DownLoadCount and BackupsLoadCount notify on every set, even when the count
        /// is unchanged.
        /// </summary>
        public int UpLoadCount
        {
            get
            {
                return upLoadCount;
            }
            set
            {
                upLoadCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpLoadCount"));
            }
        }

        public int DownLoadCount
        {
            get
            {
                return downLoadCount;
            }

            set
            {
                downLoadCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownLoadCount"));
            }
        }

        public string Storage
        {
            get
            {
                return storage;
            }

            set
            {
                storage = value;
            }
        }

        public int BackupsLoadCount
        {
            get
            {
                return backupsLoadCount;
            }

            set
            {
                backupsLoadCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackupsLoadCount"));
            }
        }

        /// <summary>
        /// Starts as "添加". Changing it raises no event, so IsEn, which derives from it, is not
        /// re-announced either.
        /// </summary>
        private string btnText = "添加";

        public string BtnText
        {
            get => btnText;
            set => btnText = value;
        }

        public bool IsEn
        {
            get
            {
                // Exact ordinal, case-sensitive match; any other text, including null, gives
                // false.
                if (BtnText == "添加")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
