using valrarex.Models;

namespace valrarex.Load
{
    /// <summary>
    /// datas is passed by ref, so an implementation may replace the caller's buffer. encoding
    /// defaults to null.
    /// </summary>
    public class DownTransmission : ITransmission
    {
        /// <param name="url">请求地址</param>
        /// <param name="datas">数据传输</param>
        /// <param name="method">Get/Post</param>
        /// <param name="contentType">默认 application/json</param>
        /// <param name="encoding">默认UTF-8格式</param>
        public void Load(string url, ref byte[] datas, string method, Load_File_Model LFM, string contentType = "application/json", System.Text.Encoding encoding = null)
        {
        }
    }
}
