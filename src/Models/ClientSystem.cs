using System;

namespace valrarex.Models
{
    /// <summary>
    /// 客户端常量与本次运行的状态。AESKey、SignatureToken 与 ClientID 与服务端共用。
    /// </summary>
    public class ClientSystem
    {
        public static string Version = "1.0.0";
        public static string DBVersion = "1";
        public static string ClientID = "valrarex-pc-client";
        public static string AESKey = "valrarex-shared-aes-key";
        public static string SignatureToken = "valrarex-shared-sign-token";
        /// <summary>分片大小（字节），登录后由服务端 info 设置</summary>
        public static long Chunk_Size = 4 * 1024 * 1024;
        /// <summary>服务器时间</summary>
        public static DateTime SystemTime;

        public string TempTicket { get; set; }
        public DateTime TempTicketExpires { get; set; }
        /// <summary>开机启动</summary>
        public bool Starting { get; set; }
    }
}
