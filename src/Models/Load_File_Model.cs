/*
 * Tracks one upload or download task: its identity, paths, size, chunk records for resuming, a
 * guarded state machine and the worker thread that runs it. Status text, timing, speed and the
 * current byte count raise PropertyChanged so a bound list can refresh, while most identity and
 * path properties are plain storage with no notification. State only moves along allowed
 * transitions, and each accepted change also updates Display_State. RunLoad starts or aborts the
 * task's thread, handing this object to the LoadPageControl run method chosen by Progress_Type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using valrarex.Controls;

namespace valrarex.Models
{
    public class Load_File_Model : INotifyPropertyChanged
    {
        public string User;
        public string DisplayIco { get; set; }
        /// <summary>
        /// Text shown for the task's status. The State setter writes it on every accepted
        /// transition, but it can also be set on its own. Each set raises a change notification
        /// even when the value is the same.
        /// </summary>
        public string Display_State
        {
            get { return display_State; }
            set { display_State = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Display_State")); }
        }
        public string Load_Time
        {
            get { return load_Time; }
            set { load_Time = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Load_Time")); }
        }

        public string Load_Speed
        {
            get { return load_Speed; }
            set { load_Speed = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Load_Speed")); }
        }
        public string File_Size_Display
        {
            get { return file_Size_Display; }
            set { file_Size_Display = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("File_Size_Display")); }
        }

        /// <summary>
        /// Decimal byte count bound to the view; each write triggers a refresh of bound views.
        /// </summary>
        public decimal File_Size_Now
        {
            get { return file_Size_Now; }
            set { file_Size_Now = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("File_Size_Now")); }
        }

        public string OverTime { get; set; }
        public decimal File_Size_Load = 0;
        /// <summary>
        /// Backing fields start at placeholder text: status "等待", and "- -" for time, speed and
        /// size until a transfer supplies real values.
        /// </summary>
        string display_State = "等待";
        string load_Time = "- -";
        string load_Speed = "- -";
        string file_Size_Display = "- -";
        decimal file_Size_Now = 0;
        public bool resume = false;
        public long speed = 0;
        private string file_ID;
        private string father_ID;
        private string file_name;
        /// <summary>
        /// Starts as "等待", the entry point of the State transitions, and is changed only through
        /// the State setter.
        /// </summary>
        private string state = "等待";
        /// <summary>
        /// Created once and exposed without a setter by UpLoadKeyList, so callers mutate this same
        /// list rather than replacing it.
        /// </summary>
        private List<string> _upLoadKeyList = new List<string>();
        private string progress_ID;
        private string progress_Type;
        private string file_Type;
        private long file_Size;
        private string file_Url;
        private string cloud_Address;
        private string local_Address;
        private string disk_Type;
        /// <summary>
        /// Starts empty, but the public setter can swap it or set it to null.
        /// </summary>
        private List<Progress_Chunk> progress_Chunk_List = new List<Progress_Chunk>();

        private int chunks_List_Number = 0;
        private string upload_token;

        private bool readOnly;

        private string exState = null;

        public event PropertyChangedEventHandler PropertyChanged;

        public string File_ID
        {
            get
            {
                return file_ID;
            }

            set
            {
                file_ID = value;
            }
        }

        /// <summary>
        /// Transition guard keyed on the current state; a rejected value is dropped silently, with
        /// no exception and no event. From "等待", anything but the two error states is taken. From
        /// "执行中", anything but "等待"; from "暂停", only "等待", "完成" or "取消". From either error state,
        /// only "等待". "完成", "取消" and any unlisted state accept nothing. For example, 等待 → 执行中 →
        /// 网络异常 is accepted, but 网络异常 → 执行中 is then ignored until the task is set back to "等待".
        /// </summary>
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                switch (state)
                {
                    case "等待":
                        // An error cannot be recorded while the task is still in "等待".
                        if (value == "传输错误" || value == "网络异常")
                        {
                            break;
                        }
                        // Setting "等待" again from "等待" is accepted and still fires both events.
                        state = value;
                        Display_State = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                        break;
                    case "执行中":
                        // A running task cannot drop straight back to "等待"; it must pass through
                        // another state such as "暂停" first.
                        if (value == "等待")
                        {
                            break;
                        }
                        state = value;
                        Display_State = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                        break;
                    case "暂停":
                        // A paused task may only be requeued, finished or cancelled; going
                        // straight back to "执行中" is ignored.
                        if (value == "等待" || value == "完成" || value == "取消")
                        {
                            state = value;
                            Display_State = value;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                        }
                        break;
                    // Both end states are final: no later value, not even "等待", changes them.
                    case "完成":
                        break;
                    case "取消":
                        break;
                    case "网络异常":
                        // After an error, the only accepted value is "等待".
                        if (value != "等待")
                        {
                            break;
                        }
                        state = value;
                        Display_State = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                        break;
                    case "传输错误":
                        if (value != "等待")
                        {
                            break;
                        }
                        state = value;
                        Display_State = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                        break;

                    // An unlisted current value locks the state for good. That can happen if an
                    // unknown string was accepted from "等待" or "执行中".
                    default:
                        break;
                }
            }
        }

        public string Father_ID
        {
            get
            {
                return father_ID;
            }

            set
            {
                father_ID = value;
            }
        }

        public string File_Name
        {
            get
            {
                return file_name;
            }

            set
            {
                file_name = value;
            }
        }

        public List<string> UpLoadKeyList
        {
            get
            {
                return _upLoadKeyList;
            }
        }

        public string Progress_ID
        {
            get
            {
                return progress_ID;
            }

            set
            {
                progress_ID = value;
            }
        }

        public string Progress_Type
        {
            get
            {
                return progress_Type;
            }

            set
            {
                progress_Type = value;
            }
        }

        public string File_Type
        {
            get
            {
                return file_Type;
            }

            set
            {
                file_Type = value;
            }
        }

        public long File_Size
        {
            get
            {
                return file_Size;
            }

            set
            {
                file_Size = value;
            }
        }

        public string File_Url
        {
            get
            {
                return file_Url;
            }

            set
            {
                file_Url = value;
            }
        }

        public string Cloud_Address
        {
            get
            {
                return cloud_Address;
            }

            set
            {
                cloud_Address = value;
            }
        }

        public string Local_Address
        {
            get
            {
                return local_Address;
            }

            set
            {
                local_Address = value;
            }
        }

        public string Disk_Type
        {
            get
            {
                return disk_Type;
            }

            set
            {
                disk_Type = value;
            }
        }

        public List<Progress_Chunk> Progress_Chunk_List
        {
            get
            {
                return progress_Chunk_List;
            }

            set
            {
                progress_Chunk_List = value;
            }
        }

        public int Chunks_List_Number
        {
            get
            {
                return chunks_List_Number;
            }

            set
            {
                chunks_List_Number = value;
            }
        }

        public string Upload_token
        {
            get
            {
                return upload_token;
            }

            set
            {
                upload_token = value;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                readOnly = value;
            }
        }

        /// <summary>
        /// Notifies on every set, unlike the neighbouring plain properties; null by default.
        /// </summary>
        public string ExState
        {
            get
            {
                return exState;
            }

            set
            {
                exState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ExState"));
            }
        }

        /// <summary>
        /// Empty string rather than null until assigned.
        /// </summary>
        private string upLoadHash = "";

        public string UpLoadHash
        {
            get
            {
                return upLoadHash;
            }

            set
            {
                upLoadHash = value;
            }
        }

        private bool overOpen = false;

        public bool OverOpen
        {
            get
            {
                return overOpen;
            }

            set
            {
                overOpen = value;
            }
        }

        public int IsRunNow = 0;

        /// <summary>
        /// Thread currently or last used for this task. RunLoad checks IsAlive on it to decide
        /// between starting and aborting.
        /// </summary>
        private System.Threading.Thread runThread = null;

        public System.Threading.Thread Runthread
        {
            get
            {
                return runThread;
            }

            set
            {
                runThread = value;
            }
        }

        /// <summary>
        /// 传输开始入口
        /// </summary>
        public void RunLoad()
        {
            // A new thread is created only when none exists or the previous one has finished. So a
            // finished task can be run again by calling RunLoad again.
            if (this.Runthread == null || !this.Runthread.IsAlive)
            {
                // Progress_Type picks the worker: "Down_Load" goes to Down_Load_Run and "Up_Load"
                // to Continue_Up_Load_Run. Any other value creates no new thread.
                switch (this.Progress_Type)
                {
                    case "Down_Load":
                        this.Runthread = new System.Threading.Thread(() => Controls.LoadPageControl.Down_Load_Run(this));
                        break;
                    case "Up_Load":
                        this.Runthread = new System.Threading.Thread(() => Controls.LoadPageControl.Continue_Up_Load_Run(this));
                        break;
                    default:
                        break;
                }
                if (this.Runthread != null)
                {
                    // Background status lets the process exit without waiting for the transfer,
                    // and lowest priority yields CPU time to other threads.
                    this.Runthread.IsBackground = true;
                    this.Runthread.Priority = System.Threading.ThreadPriority.Lowest;
                    this.Runthread.Start();
                }
            }
            else
            {
                // Calling RunLoad while the worker is alive aborts it instead of starting another,
                // so the same call acts as a start/stop toggle.
                if (this.Runthread.IsAlive)
                {
                    this.Runthread.Abort();
                }
            }
        }
    }
}
