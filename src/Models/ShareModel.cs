/*
 * View model for one share record and the file selection made while browsing it. Share metadata
 * strings are plain storage. Selection flags, sharer text and the constraint-backed date and
 * password raise PropertyChanged on every set. The checked-files list has no setter and is changed
 * through CheckListAdd, CheckListDelete and CheckListClear, each of which re-announces
 * IsChenkListNull so a bound view can re-evaluate whether any file is checked. share_constraint
 * holds the IP, host, date and password limits that Data and Password read and write.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace valrarex.Models
{
    public class ShareModel : INotifyPropertyChanged
    {
        private bool isChecked;
        private string share_Number;
        private string share_Url;
        private string share_Title;
        private string share_Description;
        private string share_View_Count;
        /// <summary>
        /// link“链接”分享,email“邮件”分享
        /// </summary>
        private string share_Type;
        private string share_Created_Time;
        private string share_Creater_Number;
        private string share_Creater_Username;
        private string share_Creater_Name;
        private List<string> _shareIDList;
        private string share_Sharers;
        private bool _isForMeShare;
        private ObservableCollection<File_Info_Model> _sfi;
        private bool resourceChecked;
        private List<File_Info_Model> _isCheckFIM;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies on every set, even when the value is unchanged.
        /// </summary>
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
        public string Share_Number
        {
            get => share_Number;
            set
            {
                share_Number = value;
            }
        }

        public string Share_Url
        {
            get => share_Url;
            set
            {
                share_Url = value;
            }
        }

        public string Share_Title
        {
            get => share_Title;
            set
            {
                share_Title = value;
            }
        }

        public string Share_Description
        {
            get => share_Description;
            set
            {
                share_Description = value;
            }
        }

        public string Share_View_Count
        {
            get => share_View_Count;
            set
            {
                share_View_Count = value;
            }
        }

        public string Share_Type
        {
            get => share_Type;
            set
            {
                share_Type = value;
            }
        }

        public string Share_Created_Time
        {
            get => share_Created_Time;
            set
            {
                share_Created_Time = value;
            }
        }

        public string Share_Creater_Number
        {
            get => share_Creater_Number;
            set
            {
                share_Creater_Number = value;
            }
        }

        public string Share_Creater_Username
        {
            get => share_Creater_Username;
            set
            {
                share_Creater_Username = value;
            }
        }

        public string Share_Creater_Name
        {
            get => share_Creater_Name;
            set
            {
                share_Creater_Name = value;
            }
        }

        /// <summary>
        /// Created on first read; a null assigned later is replaced by a new empty list on the next
        /// read.
        /// </summary>
        public List<string> ShareIDList
        {
            get
            {
                if (_shareIDList == null)
                {
                    _shareIDList = new List<string>();
                }

                return _shareIDList;
            }
            set
            {
                _shareIDList = value;
            }
        }

        /// <summary>
        /// Not initialized here, so Data and Password throw NullReferenceException until a
        /// share_constraint is assigned.
        /// </summary>
        public share_constraint share_constraint { get; set; }

        /// <summary>
        /// Reads and writes share_constraint.date; the property name differs from the field it
        /// wraps.
        /// </summary>
        public string Data
        {
            get
            {
                return share_constraint.date;
            }
            set
            {
                this.share_constraint.date = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Data"));
            }
        }

        public string Password
        {
            get => this.share_constraint.password;
            set
            {
                this.share_constraint.password = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Password"));
            }
        }

        public string Share_Sharers
        {
            get => share_Sharers;
            set
            {
                share_Sharers = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Share_Sharers"));
            }
        }

        public bool IsForMeShare
        {
            get => _isForMeShare;
            set
            {
                _isForMeShare = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsForMeShare"));
            }
        }

        /// <summary>
        /// Lazily created like ShareIDList. Replacing it through the setter raises no event, so a
        /// view bound to the old collection keeps showing that one.
        /// </summary>
        public ObservableCollection<File_Info_Model> SFI
        {
            get
            {
                if (_sfi == null)
                {
                    _sfi = new ObservableCollection<File_Info_Model>();
                }
                return _sfi;
            }

            set
            {
                _sfi = value;
            }
        }

        public bool ResourceChecked
        {
            get
            {
                return resourceChecked;
            }

            set
            {
                resourceChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ResourceChecked"));
            }
        }

        /// <summary>
        /// Getter only: the same list is kept for the object's life. Direct edits to it bypass the
        /// IsChenkListNull notification that the CheckList methods raise.
        /// </summary>
        public List<File_Info_Model> IsCheckFIM
        {
            get
            {
                if (_isCheckFIM == null)
                {
                    _isCheckFIM = new List<File_Info_Model>();
                }
                return _isCheckFIM;
            }
        }

        /// <summary>
        /// Empties the selection and raises IsChenkListNull, leaving ResourceChecked as it was.
        /// </summary>
        public void CheckListClear()
        {
            IsCheckFIM.Clear();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChenkListNull"));
        }

        /// <summary>
        /// Removing one file always clears ResourceChecked (the browser's 全选 box), even if the file was not in the list.
        /// </summary>
        public void CheckListDelete(File_Info_Model FIM)
        {
            // Removes only the first matching entry. With no match the list is unchanged, but the
            // event still fires.
            IsCheckFIM.Remove(FIM);
            if (this.ResourceChecked)
            {
                this.ResourceChecked = false;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChenkListNull"));
        }

        public void CheckListAdd(File_Info_Model FIM)
        {
            // Duplicates are allowed: adding A twice and deleting it once leaves one A, and
            // IsChenkListNull stays true.
            IsCheckFIM.Add(FIM);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChenkListNull"));
        }

        /// <summary>
        /// True when at least one file is checked. Reading it does not create the list, so a model
        /// never touched reports false.
        /// </summary>
        public bool IsChenkListNull
        {
            get
            {
                return _isCheckFIM != null && _isCheckFIM.Count > 0;
            }
        }
    }

    /// <summary>
    /// Plain public fields; the ip and host lists are not created here and stay null until
    /// assigned.
    /// </summary>
    public class share_constraint
    {
        public List<string> ip;
        public List<string> host;
        public string date;
        public string password;
    }
}
