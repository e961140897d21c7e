using System;

namespace valrarex.MyException
{
    /// <summary>
    /// 传输出错：消息说明原因，任务转为出错状态，可重试。
    /// </summary>
    public class LoadException : Exception
    {
        public LoadException(string message) : base(message) { }
        public LoadException(string message, Exception inner) : base(message, inner) { }
    }
}
