using System;

namespace valrarex.MyException
{
    /// <summary>
    /// 传输被暂停或取消而中止，不是错误。
    /// </summary>
    public class InvalidException : Exception
    {
        public InvalidException() { }
        public InvalidException(string message, Exception inner) : base(message, inner) { }
    }
}
