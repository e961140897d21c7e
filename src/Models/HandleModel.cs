using System.Collections.Generic;

namespace valrarex.Models
{
    /// <summary>
    /// 访问历史中的一步：打开的文件夹编号，以及操作（Key）与文件夹名（Value）。
    /// </summary>
    public class HandleModel
    {
        public string FileID { get; set; }
        public KeyValuePair<string, string> Handle { get; set; }
    }
}
