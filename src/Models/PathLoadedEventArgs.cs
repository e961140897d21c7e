using System;

namespace valrarex.Models
{
    /// <summary>
    /// 地址栏中一项完成布局、宽度已知。
    /// </summary>
    public class PathLoadedEventArgs : EventArgs
    {
        public double PathWidth { get; }

        public PathLoadedEventArgs(double pathWidth)
        {
            PathWidth = pathWidth;
        }
    }
}
