/*
 * Plain record of a login entry: name, ID, password text, several boolean flags and three task
 * counts. It carries no logic and no change notification.
 */
namespace valrarex.Models
{
    public class LoginUserModel
    {
        public string UserName { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 明文密码
        /// </summary>
        public string UserPassWord { get; set; }
        public bool Last { get; set; }
        /// <summary>
        /// 是否保存密码
        /// </summary>
        public bool LastPas { get; set; }
        public bool IsRecUser { get; set; }

        public bool AutoLogin { get; set; }

        public int UpLoadCount { get; set; }

        public int DownLoadCount { get; set; }

        public int BackupsCount { get; set; }
    }
}
