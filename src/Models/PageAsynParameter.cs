namespace valrarex.Models
{
    /// <summary>
    /// 异步处理参数
    /// </summary>
    public abstract class _PageAsynParameter : _AsynParameter
    {
        /// <summary>
        /// 请求排序 优先级
        /// </summary>
        public long AsynPriority { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// 请求状态消息
        /// </summary>
        public AsynMessage AsynMessage { get; set; }
    }

    /// <summary>
    /// 页数请求异步参数
    /// </summary>
    public class PageAsynParameter : _PageAsynParameter
    {
       
    }

    /// <summary>
    /// 新开页面/打开文件夹参数
    /// </summary>
    public class OpenFolderParameter : _PageAsynParameter
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public string File_ID { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string File_Name { get; set; }
        /// <summary>
        /// 目录类型
        /// </summary>
        public string isrec { get; set; }
        /// <summary>
        /// 文件分类
        /// </summary>
        public string _Type { get; set; }
        /// <summary>
        /// 是否要显示筛选页面隐藏键
        /// </summary>
        public bool HandelBool { get; set; }
        /// <summary>
        /// A public string, distinct from the HandelBool flag above.
        /// </summary>
        public string Handle { get; set; }
        /// <summary>
        /// 若为"Copy"则为跳转
        /// </summary>
        public string DiskType { get; set; }
    }

    /// <summary>
    /// 分类模式请求参数
    /// </summary>
    public class ClassifyParameter : _PageAsynParameter
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public string File_ID { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string File_Name { get; set; }

        /// <summary>
        /// 分类类型
        /// </summary>
        public string _Type { get; set; }
    }

    /// <summary>
    /// 搜索框请求参数源
    /// </summary>
    public class SearchFileParameter : _PageAsynParameter
    {
        /// <summary>
        /// 搜索字符串
        /// </summary>
        public string SearchStr;
        /// <summary>
        /// 是否显示 返回上一层级的箭头
        /// </summary>
        public bool HandelBool = false;
    }
}
