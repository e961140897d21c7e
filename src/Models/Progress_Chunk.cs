/*
 * Records resumable-transfer progress. Each Progress_Chunk carries an ID, file name, URL, hash, a
 * list of key/type/value entries and a percentage that can only rise.
 */
using System.Collections.Generic;

namespace valrarex.Models
{
    /// <summary>
    /// 断点续传容器
    /// </summary>
    public class Progress_Chunk
    {
        public string ChunkHash { get; set; }
        private string progress_ID;
        private string file_name;
        private string url;
        private List<ChunkStruck> _details;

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

        public string File_name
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

        public string Url
        {
            get
            {
                return url;
            }

            set
            {
                url = value;
            }
        }

        /// <summary>
        /// Created on first read. A null assigned through the setter is replaced by a fresh empty
        /// list on the next read, so callers never get null here.
        /// </summary>
        public List<ChunkStruck> Details
        {
            get
            {
                if (_details == null)
                {
                    _details = new List<ChunkStruck>();
                }

                return _details;
            }

            set
            {
                _details = value;
            }
        }

        private int percentage;

        public int Percentage
        {
            get
            {
                return percentage;
            }

            set
            {
                // Lower or equal values are ignored: after 40, setting 30 keeps 40. Since the
                // field starts at 0, negatives never stick.
                if (value > percentage)
                {
                    percentage = value;
                }
            }
        }
    }

    /// <summary>
    /// Each entry is three public string fields with no validation.
    /// </summary>
    public class ChunkStruck
    {
        public string key;
        public string request_type;
        public string value;
    }
}
