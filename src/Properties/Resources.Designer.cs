namespace valrarex.Properties
{
    /// <summary>
    /// Properties/Resources.resx 的强类型访问类。
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("valrarex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>云盘服务地址，以 / 结尾</summary>
        internal static string Url1 => ResourceManager.GetString("Url1");

        /// <summary>缩略图服务地址</summary>
        internal static string ImgResizeUrl => ResourceManager.GetString("ImgResizeUrl");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_上一张 => ResourceManager.GetString("ImagePre_上一张");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_下一张 => ResourceManager.GetString("ImagePre_下一张");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_下载 => ResourceManager.GetString("ImagePre_下载");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_免密分享 => ResourceManager.GetString("ImagePre_免密分享");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_分享 => ResourceManager.GetString("ImagePre_分享");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_删除 => ResourceManager.GetString("ImagePre_删除");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_用户分享 => ResourceManager.GetString("ImagePre_用户分享");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_群组分享 => ResourceManager.GetString("ImagePre_群组分享");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string ImagePre_详情 => ResourceManager.GetString("ImagePre_详情");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainAddressBtn_列表 => ResourceManager.GetString("MainAddressBtn_列表");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainAddressBtn_刷新 => ResourceManager.GetString("MainAddressBtn_刷新");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainAddressBtn_前进 => ResourceManager.GetString("MainAddressBtn_前进");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainAddressBtn_后退 => ResourceManager.GetString("MainAddressBtn_后退");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainAddressBtn_搜索 => ResourceManager.GetString("MainAddressBtn_搜索");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainAddressBtn_更多地址栏 => ResourceManager.GetString("MainAddressBtn_更多地址栏");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainAddressBtn_缩略图 => ResourceManager.GetString("MainAddressBtn_缩略图");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainLeft_分享给我 => ResourceManager.GetString("MainLeft_分享给我");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainPagLeftIco_全部文件 => ResourceManager.GetString("MainPagLeftIco_全部文件");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainPagLeftIco_分享 => ResourceManager.GetString("MainPagLeftIco_分享");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_上传 => ResourceManager.GetString("MainTopBtn_上传");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_下载 => ResourceManager.GetString("MainTopBtn_下载");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_分享 => ResourceManager.GetString("MainTopBtn_分享");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_删除 => ResourceManager.GetString("MainTopBtn_删除");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_备份设置 => ResourceManager.GetString("MainTopBtn_备份设置");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_彻底删除 => ResourceManager.GetString("MainTopBtn_彻底删除");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_新建文件夹 => ResourceManager.GetString("MainTopBtn_新建文件夹");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string MainTopBtn_更多 => ResourceManager.GetString("MainTopBtn_更多");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string SettingLeftBtn_传输 => ResourceManager.GetString("SettingLeftBtn_传输");

        /// <summary>图标路径数据（空白占位）</summary>
        internal static string SettingLeftBtn_基本 => ResourceManager.GetString("SettingLeftBtn_基本");
    }
}
