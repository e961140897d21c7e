/*
 * Carries the name of a target page as event data; the constructor stores it through PageNume,
 * which keeps and returns any value, null included.
 */
using System;

namespace valrarex.View
{
    /// <summary>
    /// 自定义的Button运行是的参数
    /// </summary>
    public class ButtonRunEventArgs : EventArgs
    {
        //切换的目标页面名称
        private string pageNume;
        public string PageNume
        {
            get
            {
                return pageNume;
            }

            set
            {
                pageNume = value;
            }
        }

        public ButtonRunEventArgs(string PageNume)
        {
            this.PageNume = PageNume;
        }
    }
}
