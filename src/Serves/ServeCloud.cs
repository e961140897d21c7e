/*
 * Static client for the cloud-drive server's HTTP API. Most methods put the session token from
 * MainWindow.User.Token into an X-auth-token header, fill a string dictionary of parameters and
 * call MainWindow.ServeHttp (Get_Serve, Post_Serve or Post) on Properties.Resources.Url1 plus an
 * endpoint path, then return the ServeRespone. Login first calls GetTicket to store a temporary
 * ticket in MainWindow.ClientS, then sends AES-encrypted, MD5-signed credentials and writes the
 * returned token and profile into MainWindow.User, so the token-bearing calls depend on a
 * completed login. Listing methods turn the server's dictionaries into File_Info_Model or
 * ShareModel objects, with display sizes, icons, preview abilities and local paths, and replace
 * SR.Entity with that result. Login also records per-user settings and remembered passwords in the
 * local User table through ServeDataBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using Newtonsoft.Json;
using valrarex.Models;

namespace valrarex.Serves
{

    public class ServeCloud
    {
        /// <summary>
        /// 获取版本上传记录
        /// </summary>
        /// <param name="File_ID"></param>
        /// <returns></returns>
        public static ServeRespone GetHistoryList(string File_ID)
            {
            // The file is named only in the path, file/histories/{File_ID}, and the query
            // dictionary stays empty. The ServeRespone is returned unconverted, so callers read
            // the history records from Entity themselves and should check Status_Code first.
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "file/histories/" + File_ID, paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubling each single quote keeps a value inside a quoted SQL string literal, e.g.
            // O'Neil becomes O''Neil. Null passes through as null, which string concatenation in
            // Login then turns into an empty literal ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 读取记住的密码：以当前Windows用户的DPAPI解密Base64文本，不能解密的值（如旧的明文密码）读作空密码
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string UnprotectPassword(string value)
        {
            try
            {
                // Reverses the Protect call in Login: Base64 text to bytes, DPAPI decryption bound
                // to the current Windows user with no extra entropy, then UTF-8 decoding. A value
                // saved by another Windows account cannot be decrypted here.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                // Any failure (null input, text that is not Base64, data DPAPI rejects) gives an
                // empty string, so a caller sees an empty password and never an exception.
                return "";
            }
        }

        /// <summary>
        /// 判断本地路径是否位于指定目录之内
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        private static bool IsInsideFolder(string basePath, string fullPath)
        {
            // An empty or null base means there is no folder to confine the path to, so any path
            // is accepted.
            if (string.IsNullOrEmpty(basePath))
            {
                return true;
            }
            try
            {
                // The base is normalised and always ends in exactly one separator, so C:\data
                // matches C:\data\a.txt but not C:\database\a.txt, and C:\data\\ and C:\data give
                // the same root. The base folder itself, C:\data, does not count as inside.
                string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string target = Path.GetFullPath(fullPath);
                // GetFullPath resolves . and .. segments first, so C:\data\..\x.txt becomes
                // C:\x.txt and fails the prefix test. The comparison ignores case, as Windows
                // paths do.
                return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (PathTooLongException)
            {
                // A combined path longer than the system limit cannot be resolved, so the item is
                // treated as outside and its local address is dropped.
                return false;
            }
            catch (Exception)
            {
                // Illegal characters, unsupported formats or any other GetFullPath failure also
                // count as outside, never as inside.
                return false;
            }
        }

        /// <summary>
        /// 外网环境-登录账户
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="UserPassword"></param>
        /// <param name="User_Name_List"></param>
        /// <param name="rememberPassword"></param>
        /// <param name="autoLogin"></param>
        /// <param name="isAccountLogin"></param>
        /// <returns></returns>
        public static KeyValuePair<bool, string> Login(string UserName,string UserPassword,ObservableCollection<LoginUserModel> User_Name_List,
            bool rememberPassword,bool autoLogin,bool isAccountLogin)
        {

            // The ticket request stores MainWindow.ClientS.TempTicket, which the signature and the
            // login URL below both read. Its returned ServeRespone is not checked, so on failure
            // the login goes on with whatever TempTicket already holds.
            GetTicket(ClientSystem.ClientID);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("username",UserName);
            paramsList.Add("password", UserPassword);
            paramsList.Add("device_type", "PC");
            paramsList.Add("client_terminal_type", "client");
            if (isAccountLogin)
            {
                // isAccountLogin picks the server's login type, "account" or "nusoap". The same
                // flag later decides whether remembered-password and auto-login settings are
                // written, and it is stored in the inserted User row.
                paramsList.Add("type", "account");
            }
            else
            {
                paramsList.Add("type", "nusoap");
            }
            string paramsData = JsonConvert.SerializeObject(paramsList);
            StringBuilder paramsDataSB = new StringBuilder();
            // The 12-character string from GenerateCheckCode is placed in front of the JSON before
            // encryption. The response is decrypted and passed straight to the JSON deserializer,
            // with no prefix removed.
            paramsDataSB.Append(AES_Serve.GenerateCheckCode(12, true, true,true));
            paramsDataSB.Append(paramsData);
            string plainText = paramsDataSB.ToString();
            // The whole plaintext, prefix plus JSON with username and password, is encrypted with
            // ClientSystem.AESKey. Only this ciphertext goes in the request body as msg_encrypt.
            string encryptData = AES_Serve.AesEncrypt(plainText, ClientSystem.AESKey);
            Dictionary<string, string> paramsForSignTemp = new Dictionary<string, string>();
            paramsForSignTemp.Add("tempticket", MainWindow.ClientS.TempTicket);
            paramsForSignTemp.Add("msg_encrypt", encryptData);
            MD5 hasher = new MD5CryptoServiceProvider();
            // The signature input is ClientSystem.SignatureToken followed by the string
            // GetDictiongarySorting builds from tempticket and msg_encrypt. The server must
            // receive the same two values, which is why the ticket goes in the query string and
            // the ciphertext in the body.
            string SignSource = ClientSystem.SignatureToken + AES_Serve.GetDictiongarySorting(paramsForSignTemp);
            byte[] md5 = hasher.ComputeHash(Encoding.UTF8.GetBytes(SignSource));
            // BitConverter writes each byte as two uppercase hex digits joined by dashes. Removing
            // the dashes gives a 32-character digest, e.g. bytes 0A FF become "0A-FF" and then
            // "0AFF".
            string Sign = BitConverter.ToString(md5).Replace("-", "");
            Dictionary<string, string> paramsData2 = new Dictionary<string, string>();
            paramsData2.Add("msg_encrypt", encryptData);
            // No auth header is sent, since the session token does not exist yet. tempticket and
            // sign are appended to the URL as they are, while msg_encrypt is the only body field.
            ServeRespone SR = MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "user/login?tempticket="+MainWindow.ClientS.TempTicket+"&sign="+Sign, new Dictionary<string, string>(),paramsData2);
            if (SR.Status_Code != "200")
            {
                return new KeyValuePair<bool, string>(false, SR.Message);
            }
            else if (SR.Status_Code == "200")
            {
                // A successful response carries its own msg_encrypt, decrypted with the same AES
                // key into a JSON object. Each key read below must exist in that object: the ==
                // null checks only cover keys present with a JSON null, which become empty
                // strings.
                Dictionary<string, object> paramsReceive = SR.Entity as Dictionary<string, object>;
                string ReceiveData = paramsReceive["msg_encrypt"].ToString();
                string returnData = AES_Serve.AesDecrypt(ReceiveData, ClientSystem.AESKey);
                Dictionary<string, object> paramsReturnData = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(returnData);
                // ClientSystem.SystemTime and the token expiry are parsed with Convert.ToDateTime,
                // so the server must send them in a format the current culture can parse.
                ClientSystem.SystemTime = Convert.ToDateTime(paramsReturnData["system_time"] == null ? "" : paramsReturnData["system_time"]);
                MainWindow.User.Token = paramsReturnData["x_auth_token"] == null ? "" : paramsReturnData["x_auth_token"].ToString();
                MainWindow.User.Refresh_Token = paramsReturnData["refresh_token"] == null ? "" : paramsReturnData["refresh_token"].ToString();
                MainWindow.User.Expires = paramsReturnData["authtoken_expire_time"] == null ? "" : paramsReturnData["authtoken_expire_time"].ToString();
                MainWindow.User.ExpiresTime = Convert.ToDateTime(paramsReturnData["authtoken_expire_time"] == null ? "" : paramsReturnData["authtoken_expire_time"]);
                // The refresh deadline is the access-token expiry plus 22 hours. For example, an
                // expiry of 10:00 gives a refresh deadline of 08:00 the next day.
                MainWindow.User.RefreshExpiresTime = MainWindow.User.ExpiresTime + new TimeSpan(22, 0, 0);
                MainWindow.User.User_Number = paramsReturnData["user_number"] == null ? "" : paramsReturnData["user_number"].ToString();
                MainWindow.User.UserName = paramsReturnData["username"] == null ? "" : paramsReturnData["username"].ToString();
                MainWindow.User.Name = paramsReturnData["name"] == null ? "" : paramsReturnData["name"].ToString();
                MainWindow.User.Email = paramsReturnData["email"] == null ? "" : paramsReturnData["email"].ToString();
                MainWindow.User.Avatar = paramsReturnData["avatar"] == null ? "" : paramsReturnData["avatar"].ToString();
                // Used and total space are reset to zero here. Login does not read them from the
                // response, so they stay zero until something else sets them.
                MainWindow.User.used_Space = 0m;
                MainWindow.User.total_Space = 0m;
                MainWindow.User.IsRecUser = isAccountLogin;
                MainWindow.User.Storage = paramsReturnData["storage"] == null ? "" : paramsReturnData["storage"].ToString();
                // The same ServeDataBase connection is opened before the statements are queued and
                // closed after the batch runs.
                ServeDataBase SDB = new ServeDataBase();
                SDB.Open();
                
                List<string> sqlList = new List<string>();
                // With no saved accounts, the current user gets the default upload, download and
                // backup counts of 2. A new User row is queued with those counts, an empty
                // password and the boolean flags written as "True"/"False" text by bool.ToString.
                if (User_Name_List.Count ==0)
                {
                    MainWindow.User.UpLoadCount = 2;
                    MainWindow.User.DownLoadCount = 2;
                    MainWindow.User.BackupsLoadCount = 2;
                    sqlList.Add("INSERT INTO User VALUES ('"+SqlText(MainWindow.User.User_Number)+"','" + SqlText(UserName) + "', '','2','2','2','"+false.ToString()+"','" + false.ToString() + "','" + isAccountLogin.ToString() + "','" + false.ToString() + "','" + false.ToString() + "')");
                }
                else
                {
                    // The counter marks the last element. A saved user whose UserID matches the
                    // server's user_number supplies the stored counts and ends the loop. Only when
                    // the last element is reached without a match are the defaults set and a row
                    // inserted, e.g. with three saved users and no match, the insert happens on
                    // the third pass.
                    int count = 0;
                    foreach (var item in User_Name_List)
                    {
                        count++;
                        if (MainWindow.User.User_Number== item.UserID)
                        {
                            MainWindow.User.UpLoadCount = item.UpLoadCount;
                            MainWindow.User.DownLoadCount = item.DownLoadCount;
                            MainWindow.User.BackupsLoadCount = item.BackupsCount;
                            break;
                        }
                        else if(count==User_Name_List.Count)
                        {
                            MainWindow.User.UpLoadCount = 2;
                            MainWindow.User.DownLoadCount = 2;
                            MainWindow.User.BackupsLoadCount = 2;
                            sqlList.Add("INSERT INTO User VALUES ('" + SqlText(MainWindow.User.User_Number) + "','" + SqlText(UserName) + "', '','2','2','2','" + false.ToString() + "','"+ false.ToString() + "','" + isAccountLogin.ToString() + "','" + false.ToString() + "','" + false.ToString() + "')");
                        }
                    }
                }
                // Password and auto-login bookkeeping runs only for account logins. With the other
                // login type the User row may still be inserted, but no Last, LastPas, PassWord or
                // AutoLogin values change.
                if (isAccountLogin)
                {
                    if (rememberPassword)
                    {
                        // These UPDATEs have no WHERE clause and reset every saved account. When
                        // the password is to be remembered, all stored passwords and flags are
                        // cleared first, and the per-user statements queued after this one set
                        // them again for the current account only.
                        sqlList.Add("UPDATE User SET PassWord = '',Last = '" + false.ToString() + "',LastPas = '" + false.ToString() +
                       "',AutoLogin = '" + false.ToString() + "'");
                    }
                    else
                    {
                        // Without remember-password, stored passwords are only wiped if the
                        // current account had one saved (LastPas). Every matching entry in the
                        // list queues the same blanket clear.
                        bool isAdd = true;
                        foreach (var savedUser in User_Name_List)
                        {
                            if (savedUser.UserID == MainWindow.User.User_Number && savedUser.LastPas)
                            {
                                isAdd = false;
                                sqlList.Add("UPDATE User SET PassWord = '',Last = '" + false.ToString() + "',LastPas = '" + false.ToString() +
                               "',AutoLogin = '" + false.ToString() + "'");
                            }
                        }

                        // When the current account had no saved password, only Last and AutoLogin
                        // are reset on all rows. Other accounts keep their remembered passwords.
                        if (isAdd)
                        {
                            sqlList.Add("UPDATE User SET Last = '" + false.ToString() + "',AutoLogin = '" + false.ToString() + "'");
                        }
                    }
                    //将最后登录的账户ISlast改为true
                    sqlList.Add("UPDATE User SET Last = '" + true.ToString() + "' WHERE User_Number = '" + SqlText(MainWindow.User.User_Number) + "'");
                    // The password is encrypted with DPAPI for the current Windows user and
                    // Base64-encoded before it is stored, so only UnprotectPassword under the same
                    // Windows account can read it back. LastPas marks that a saved password
                    // exists.
                    if (rememberPassword)
                    {
                        sqlList.Add("UPDATE User SET PassWord = '" + Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(UserPassword), null, DataProtectionScope.CurrentUser)) + "' , LastPas = '" + true.ToString() + "' WHERE User_Number = '" + SqlText(MainWindow.User.User_Number) + "'");
                    }
                    // AutoLogin is set only for the current account, after the blanket resets
                    // queued above cleared it on all rows.
                    if (autoLogin)
                    {
                        sqlList.Add("UPDATE User SET AutoLogin = '" + true.ToString() + "' WHERE User_Number = '" + SqlText(MainWindow.User.User_Number) + "'");
                    }
                }
                // The statements are queued in an order where the resets of all rows come before
                // the current user's Last, password and auto-login updates, so that reordering the
                // list would undo the per-user values.
                SDB.batchSql(sqlList);

                SDB.Close();
                // The program counts as set to launch at Windows start when a shortcut named
                // valrarex.exe.lnk exists in the current user's Startup folder. The result is
                // stored in MainWindow.ClientS.Starting.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), string.Format("{0}.lnk", "valrarex.exe"));

                MainWindow.ClientS.Starting = File.Exists(path);

                return new KeyValuePair<bool, string>(true, "登录成功");
            }

            else
            {
                return new KeyValuePair<bool, string>(false, SR.Message);
            }

        }

        /// <summary>
        /// 重命名资源
        /// </summary>
        /// <param name="name"></param>
        /// <param name="number"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ServeRespone Rename(string name,string number,string type)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("name", name);
            paramsList.Add("number", number);
            paramsList.Add("type", type);
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "rename", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取预览URL-文档，图片，视频，音频，其他
        /// </summary>
        /// <param name="FIM"></param>
        /// <param name="is_edit"></param>
        /// <returns></returns>
        public static PreViewModel Get_PreView_Uril(File_Info_Model FIM,string is_edit = "false")
        {
            // IsPreView is decided only from the type and the ability array built by
            // ReadOrEditOrPlay. Images, video and music are always previewable, documents and
            // "other" only when the array holds read, edit or play. Any other type, including
            // folder, leaves PreViewModel's default.
            PreViewModel PVM = new PreViewModel(); 
            switch (FIM.Type)
            {
                case "document":
                    foreach (var item in FIM.ReadOrEditOrPlay)
                    {
                        if(item== "read"|| item == "edit"|| item == "play")
                        {
                            PVM.IsPreView = true;
                            break;
                        }
                    }
                    break;
                case "image":
                    PVM.IsPreView = true;
                    break;
                case "video":
                    PVM.IsPreView = true;
                    break;
                case "music":
                    PVM.IsPreView = true;
                    break;
                case "other":
                    foreach (var item in FIM.ReadOrEditOrPlay)
                    {
                        if (item == "read" || item == "edit"|| item == "play")
                        {
                            PVM.IsPreView = true;
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Images never contact the server here. Every other type asks for preview/{File_ID},
            // even when IsPreView stayed false.
            if(FIM.Type!= "image")
            {
                Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
                paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
                Dictionary<string, string> paramsList = new Dictionary<string, string>();
                ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "preview/" + FIM.File_ID, paramsHttpHead, paramsList);
                PVM.Status_code = SR.Status_Code;
                if (PVM.Status_code == "200")
                {
                    // A non-empty trans_path, which can hold a transcoded copy, wins over
                    // preview_path. Both keys must be present in the response entity.
                    if((SR.Entity as Dictionary<string, object>)["trans_path"].ToString()!="")
                    {
                        PVM.Url = (SR.Entity as Dictionary<string, object>)["trans_path"].ToString();
                    }
                    else
                    {
                        PVM.Url = (SR.Entity as Dictionary<string, object>)["preview_path"].ToString();
                    }
                    
                    PVM.Message = SR.Message;
                }
                else
                {
                    // On failure Url is null and Status_code keeps the server's code, so callers
                    // can pass the message on while telling failure apart from an image result.
                    PVM.Url = null;
                    PVM.Message = SR.Message;
                }
                return PVM;
            }
            else
            {
                // Images return a fixed "200" with an empty message and a null Url, so callers
                // must get image content some other way and not treat the null Url as an error.
                PVM.Status_code = "200";
                PVM.Message = "";
                PVM.Url = null;
                return PVM;
            }
            
        }

        /// <summary>
        /// 在线编辑文档
        /// </summary>
        /// <param name="File_ID"></param>
        /// <returns></returns>
        public static ServeRespone EditDoc(string File_ID)
        {
            // Only the auth header and the path edit/{File_ID} are sent. The raw response holding
            // the editing details is returned as is.
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "edit/" + File_ID, paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取预览URL-文档，图片，视频，音频，其他-内外网通用（分享预览）
        /// </summary>
        /// <param name="sfi"></param>
        /// <param name="SPM"></param>
        /// <returns></returns>
        public static PreViewModel GetSharePreview(File_Info_Model sfi,ShareModel SPM)
        {
            PreViewModel PVM = new PreViewModel();
            switch (sfi.Type)
            {
                case "document":
                    foreach (var item in sfi.ReadOrEditOrPlay)
                    {
                        if (item == "read" || item == "edit" || item == "play")
                        {
                            PVM.IsPreView = true;
                            break;
                        }
                    }
                    break;
                case "image":
                    PVM.IsPreView = true;
                    break;
                case "video":
                    PVM.IsPreView = true;
                    break;
                case "music":
                    PVM.IsPreView = true;
                    break;
                case "other":
                    foreach (var item in sfi.ReadOrEditOrPlay)
                    {
                        if (item=="read" || item == "edit" || item == "play")
                        {
                            PVM.IsPreView = true;
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }
            if (sfi.Type != "image")
            {
                ServeRespone SR = null;
                // A share received from someone else (IsForMeShare, set by GetShareMeList) is
                // previewed through share/preview with the share number, the resource number and
                // the share's constraint as JSON. It uses ServeHttp.Post, not Post_Serve.
                if (SPM.IsForMeShare)
                {
                    Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
                    paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
                    Dictionary<string, string> paramsList = new Dictionary<string, string>();
                    paramsList.Add("share_number", SPM.Share_Number);
                    paramsList.Add("share_resource_number", sfi.File_ID);
                    paramsList.Add("share_constraint", JsonConvert.SerializeObject(SPM.share_constraint));
                    SR = MainWindow.ServeHttp.Post(Properties.Resources.Url1 + "share/preview", paramsHttpHead, paramsList);
                }
                else
                {
                    Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
                    paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
                    Dictionary<string, string> paramsList = new Dictionary<string, string>();
                     // Shares the user created are previewed like their own files, through
                     // preview/{File_ID} with only the auth header.
                     SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "preview/" + sfi.File_ID, paramsHttpHead, paramsList);
                }

                PVM.Status_code = SR.Status_Code;
                if (PVM.Status_code == "200")
                {
                    if ((SR.Entity as Dictionary<string, object>)["trans_path"].ToString() != "")
                    {
                        PVM.Url = (SR.Entity as Dictionary<string, object>)["trans_path"].ToString();
                    }
                    else
                    {
                        PVM.Url = (SR.Entity as Dictionary<string, object>)["preview_path"].ToString();
                    }

                    PVM.Message = SR.Message;
                }
                else
                {
                    PVM.Url = null;
                    PVM.Message = SR.Message;
                }
                return PVM;
            }
            else
            {
                PVM.Status_code = "200";
                PVM.Message = "";
                PVM.Url = null;
                return PVM;
            }

        }

        /// <summary>
        /// 新建文件夹-一次性支持批量新建
        /// </summary>
        /// <param name="Folder_ID"></param>
        /// <param name="New_Folder_Name"></param>
        /// <param name="Disk_Type"></param>
        /// <returns></returns>
        public static ServeRespone Creat_Folder(string Folder_ID, List<string> New_Folder_Name,string Disk_Type)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            // "B_0" is the backup root, sent as number "0" with disk_type backup, while "0" is the
            // cloud root with disk_type cloud. Any other folder ID is sent as is, with no
            // disk_type, for example a folder under backup is addressed by its own ID alone.
            paramsList.Add("number", Folder_ID == "B_0" ? "0" : Folder_ID);
            if (Folder_ID == "B_0")
            {
                paramsList.Add("disk_type", "backup");
            }
            else if (Folder_ID == "0")
            {
                paramsList.Add("disk_type", "cloud");
            }
            // The folder names go as one JSON array string, e.g. ["a","b"] is sent as the text
            // ["a","b"], so several folders are created in one request.
            paramsList.Add("paramslist", JsonConvert.SerializeObject(New_Folder_Name));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "folder/tree", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 批量新建文件夹-methPost
        /// </summary>
        /// <param name="paramsList"></param>
        /// <returns></returns>
        public static ServeRespone Creat_Folder_Batch(List<Dictionary<string, string>> paramsList)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> dictionaryDataParams = new Dictionary<string, string>();
            string dictionariesString = "";
            foreach (Dictionary<string, string> dictionaryParams in paramsList)
            {
                // The array is built by hand: each dictionary is serialized on its own, followed
                // by a comma. Two entries {"n":"1"} and {"n":"2"} give {"n":"1"},{"n":"2"}, before
                // the trailing comma is removed.
                dictionariesString += JsonConvert.SerializeObject(dictionaryParams) + ",";
            }
            // Dropping the last character removes the trailing comma before the brackets are
            // added. The list must not be empty: with no entries the string is empty and
            // Remove(-1, 1) throws ArgumentOutOfRangeException.
            dictionaryDataParams.Add("paramslist", "[" + dictionariesString.Remove(dictionariesString.Length - 1, 1) + "]");
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "folder/batch", paramsHttpHead, dictionaryDataParams);
        }

        /// <summary>
        /// 获取文件夹列表
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="searchName"></param>
        /// <param name="is_rec"></param>
        /// <param name="disk_type"></param>
        /// <param name="category"></param>
        /// <param name="Offset"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public static ServeRespone Get_File_Info(File_Info_Model folder, string searchName, string is_rec, string disk_type,string category,
            string Offset= null, string Limit = null)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();

            // searchName is URL-encoded here, before ServeHttp gets the parameters. The filter
            // values is_rec and category are always sent, and is_star is fixed to "false".
            if (searchName != null)
            {
                paramsList.Add("searchName", HttpUtility.UrlEncode(searchName));
            }
            paramsList.Add("is_rec", is_rec);
            paramsList.Add("is_star", "false");
            paramsList.Add("category", category);

            if (Offset != null)
            {
                // offset and limit are sent only when given, so a call without them leaves paging
                // to the server's defaults.
                paramsList.Add("offset", Offset);
            }
            if (Limit != null)
            {
                paramsList.Add("limit", Limit);
            }
            // The three root IDs choose disk_type backup, cloud or recycle. Subfolder IDs send no
            // disk_type, and the disk_type argument of this method is not used to pick it.
            if (folder.File_ID == "B_0")
            {
                paramsList.Add("disk_type", "backup");
            }
            else if (folder.File_ID == "0")
            {
                paramsList.Add("disk_type", "cloud");
            }
            else if (folder.File_ID == "R_0")
            {
                paramsList.Add("disk_type", "recycle");
            }
            // "B_0" and "R_0" are rewritten to "0" in the path, so all three roots request
            // folder/content/0 and are told apart only by disk_type.
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "folder/content/" + (folder.File_ID== "B_0" || folder.File_ID == "R_0"?"0":folder.File_ID), paramsHttpHead, paramsList);

            // On failure the response comes back with its server Entity untouched. Only on "200"
            // does Entity become a total and a model list, so callers must check Status_Code
            // before casting.
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            // total is the server's count of all matching entries, not just this page. It is kept
            // next to the list so callers can page with Offset and Limit.
            long total = Convert.ToInt64((SR.Entity as Dictionary<string, object>)["total"]);
            List<File_Info_Model> list = new List<File_Info_Model>();
            foreach (Dictionary<string, object> item in (SR.Entity as Dictionary<string, object>)["datas"] as ArrayList)
            {
                File_Info_Model FIM = new File_Info_Model();
                FIM.File_ID = item["number"].ToString();
                FIM.Father_ID = item["parent_number"].ToString();
                FIM.DisplayIco = Get_Image(item["type"].ToString(), item["file_ext"].ToString());
                // Folders get the type "folder", files take the server's file_type category (e.g.
                // document, image, video), which the preview code switches on.
                FIM.Type = Convert.ToString(item["type"]) == "folder" ? "folder" : item["file_type"].ToString();
                // The display name joins name and extension with a dot only when there is an
                // extension, e.g. name "report" and file_ext "docx" give "report.docx", while an
                // empty extension leaves just "report". File_T_Name keeps the bare name.
                FIM.File_Name = item["file_ext"].ToString() == "" ? item["name"].ToString() : item["name"] + "." + item["file_ext"];
                FIM.File_T_Name = item["name"].ToString();
                FIM.File_Ext = item["file_ext"].ToString();
                FIM.Local_Address = null;
                if (FIM.Type != "folder")
                {
                    FIM.File_Size = Convert.ToInt64(item["bytes"]);
                }
                // Only files have a byte count. A folder keeps the model's default File_Size, but
                // its display text is fixed before the size is used.
                Decimal size = FIM.File_Size;
                if (FIM.Type == "folder")
                {
                    FIM.File_Size_Display = "- -";
                }
                else if (size > 0 && size < 1024)
                {
                    // Any file from 1 to 1023 bytes shows as "1KB", so small files never round
                    // down to zero. A file of exactly 0 bytes skips this branch and shows "0KB".
                    FIM.File_Size_Display = "1KB";
                }
                else
                {
                    // Thresholds are strict: over 1073741824 bytes shows GB with two decimals,
                    // over 1048576 shows MB with two decimals, otherwise whole KB. Exactly 1048576
                    // bytes shows "1024KB". Math.Round on decimal rounds halves to even, so 2560
                    // bytes (2.5) shows "2KB" and 1536 bytes (1.5) shows "2KB".
                    FIM.File_Size_Display = size > 1024 * 1024 * 1024 ? Math.Round(size / (1024 * 1024 * 1024), 2) + "GB" :
                               size > 1024 * 1024 ? Math.Round(size / (1024 * 1024), 2) + "MB" : Math.Round(size / 1024) + "KB";
                }
                FIM.Last_Alter_Time = item["last_update_date"].ToString();
                FIM.Disk_Type = item["disk_type"].ToString();
                FIM.IsChecked = false;
                FIM.is_History = Convert.ToBoolean(item["is_history"]);
                FIM.File_Hash = item["hash"]==null?null: item["hash"].ToString();
                FIM.IsLock = Convert.ToBoolean(item["is_lock"]);
                if(FIM.IsLock)
                {
                    FIM.Lock_Reason = item["lock_reason"] == null ? "" : item["lock_reason"].ToString();
                }
                // The ability lookup gets the text after the last dot of the display name, e.g.
                // "a.v2.docx" gives "docx". A name without a dot passes whole. Splitting the
                // result on '/' gives three slots such as ["read","edit",""].
                FIM.ReadOrEditOrPlay = ReadOrEditOrPlay(FIM.File_Name.Split('.')[FIM.File_Name.Split('.').Length-1]).Split('/');
                // Only 3gp, avi and mov files, in any case, read transcode_status from the server,
                // and that key must then be present. Every other file, and every folder, gets
                // "none".
                FIM.Transcode_Status = FIM.File_Ext.Equals("3gp", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("avi", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("mov", StringComparison.OrdinalIgnoreCase) ? item["transcode_status"].ToString() : "none";
                FIM.Is_Share = Convert.ToInt32(item["share_count"]) > 0;
                // Recycle listings leave PathNumberList unset. Elsewhere parent_path_number, such
                // as "/12/34/", splits into ["", "12", "34", ""], where the empty parts come from
                // the outer slashes.
                if (disk_type != "recycle")
                {
                    FIM.PathNumberList = item["parent_path_number"].ToString().Split('/').ToList();
                }  
                // The parent folder model takes each entry's disk_type, so after the loop it holds
                // the last entry's value. An empty listing leaves it unchanged.
                folder.Disk_Type = Convert.ToString(item["disk_type"]);
                list.Add(FIM);
            }
            // Local paths are built only when the parent folder has a local address, meaning the
            // listing is mapped to disk, e.g. for download.
            if (folder.Local_Address != null)
            {
                foreach (File_Info_Model FIM in list)
                {
                    FIM.Local_Address = folder.Local_Address;
                    // Ancestors are appended in path order, but only those present in this same
                    // result list. With PathNumberList ["", "12", "34", ""], where 12 is folder
                    // "A" in the list and 34 is not, base\report.docx becomes base\A\report.docx.
                    foreach (string strPath in FIM.PathNumberList)
                    {
                        if (strPath != "")
                        {
                            foreach (File_Info_Model ancestor in list)
                            {
                                if (strPath == ancestor.File_ID)
                                {
                                    FIM.Local_Address = FIM.Local_Address + "\\" + ancestor.File_Name;
                                }
                            }
                        }
                    }
                    // The item's own name always comes last, so folders get their own directory
                    // path and files their full file path.
                    FIM.Local_Address = FIM.Local_Address + "\\" + FIM.File_Name;
                    // A name such as ".." can make the combined path resolve outside the parent
                    // folder's local address. Such entries get a null Local_Address, and code that
                    // writes to disk must expect null.
                    if (!IsInsideFolder(folder.Local_Address, FIM.Local_Address))
                    {
                        FIM.Local_Address = null;
                    }
                }
            }
            // Only the first page (Offset "0") of the cloud root listing with category "all" gets
            // a synthetic backup-folder entry with ID "B_0" at the top. It has no server
            // counterpart and is not counted in total, so a page can hold one more item than
            // Limit.
            if (folder.File_ID == "0" && disk_type== "cloud" && category== "all" && Offset== "0")
            {
                File_Info_Model FIM = new File_Info_Model();
                FIM.File_ID = "B_0";
                FIM.DisplayIco =  "pack://application:,,,/valrarex;component/Resources/备份文件夹.png";
                FIM.Type = "folder";
                FIM.File_Name = "备份文件夹";
                FIM.Local_Address = null;
                FIM.File_Size_Display = "- -";
                FIM.Last_Alter_Time = null;
                FIM.Disk_Type = "backup";
                FIM.IsChecked = false;
                FIM.Transcode_Status = "";
                // Splitting "/" yields two empty strings, so the local-path loop finds no
                // ancestors for the synthetic entry.
                FIM.PathNumberList = "/".Split('/').ToList();
                list.Insert(0,FIM);
            }
            // The success result replaces the raw server data with a KeyValuePair of the total and
            // the converted list.
            SR.Entity = new KeyValuePair<Int64, List<File_Info_Model>>(total, list);
            return SR;
        }

        /// <summary>
        /// 全局搜索文件/文件夹
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="disk_type"></param>
        /// <param name="category"></param>
        /// <param name="searchName"></param>
        /// <param name="isGetPathName"></param>
        /// <param name="Offset"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public static ServeRespone SearchResource(File_Info_Model folder, string disk_type, string category, string searchName,
            bool isGetPathName, string Offset= null, string Limit= "1000")
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // category, searchName and offset are sent only when non-null. searchName is
            // URL-encoded as in Get_File_Info.
            if (category != null)
            {
                paramsList.Add("category", category);
            }
            if (searchName != null)
            {
                paramsList.Add("searchName", HttpUtility.UrlEncode(searchName));
            }
            if (Offset != null)
            {
                paramsList.Add("offset", Offset);
            }
            // limit is always sent. It defaults to "1000", so a search without paging still
            // returns a large page, and a caller passing null sends a null limit value.
            paramsList.Add("limit", Limit);
            // is_get_path_name is written as lowercase "true"/"false" text, which the server's
            // flag expects, unlike bool.ToString's "True"/"False".
            paramsList.Add("is_get_path_name", isGetPathName?"true":"false");
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "resource/search", paramsHttpHead, paramsList);
            List<File_Info_Model> list = new List<File_Info_Model>();
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            ArrayList alist = (SR.Entity as Dictionary<string, object>)["datas"] as ArrayList;
            long total = Convert.ToInt64((SR.Entity as Dictionary<string, object>)["total"]);
            foreach (Dictionary<string, object> item in alist)
            {
                File_Info_Model FIM = new File_Info_Model();
                FIM.File_ID = item["number"].ToString();
                FIM.Father_ID = item["parent_number"].ToString();
                FIM.DisplayIco = Get_Image(item["type"].ToString(), item["file_ext"].ToString());
                FIM.Type = item["type"].ToString() == "folder" ? "folder" : item["file_type"].ToString();
                FIM.File_Name = item["file_ext"].ToString() == "" ? item["name"].ToString() : item["name"] + "." + item["file_ext"];
                FIM.File_T_Name = item["name"].ToString();
                FIM.File_Ext = item["file_ext"].ToString();
                FIM.Local_Address = null;
                if (FIM.Type != "folder")
                {
                    FIM.File_Size = Convert.ToInt64(item["bytes"]);
                }
                Decimal size = FIM.File_Size;
                if (FIM.Type == "folder")
                {
                    FIM.File_Size_Display = "- -";
                }
                else if (size > 0 && size < 1024)
                {
                    FIM.File_Size_Display = "1KB";
                }
                else
                {
                    FIM.File_Size_Display = size > 1024 * 1024 * 1024 ? Math.Round(size / (1024 * 1024 * 1024), 2) + "GB" :
                               size > 1024 * 1024 ? Math.Round(size / (1024 * 1024), 2) + "MB" : Math.Round(size / 1024) + "KB";
                }
                FIM.Last_Alter_Time = item["last_update_date"].ToString();
                FIM.Disk_Type = item["disk_type"].ToString();
                FIM.IsChecked = false;
                FIM.is_History = Convert.ToBoolean(item["is_history"]);
                FIM.File_Hash = item["hash"] == null ? null : item["hash"].ToString();
                FIM.IsLock = Convert.ToBoolean(item["is_lock"]);
                if (FIM.IsLock)
                {
                    FIM.Lock_Reason = item["lock_reason"] == null ? "" : item["lock_reason"].ToString();
                }
                FIM.ReadOrEditOrPlay = ReadOrEditOrPlay(FIM.File_Name.Split('.')[FIM.File_Name.Split('.').Length-1]).Split('/');
                FIM.Transcode_Status = FIM.File_Ext.Equals("3gp", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("avi", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("mov", StringComparison.OrdinalIgnoreCase) ? item["transcode_status"].ToString() : "none";
                FIM.Is_Share = Convert.ToInt32(item["share_count"]) > 0;
                // Unlike the folder listing, search results always get PathNumberList, so the
                // local-path pass below never depends on the disk type.
                FIM.PathNumberList = item["parent_path_number"].ToString().Split('/').ToList();
                list.Add(FIM);
            }
            // Search results come from many folders. Only ancestors present in the same page can
            // be added to a path, so the resulting paths can be flatter than the tree on the
            // server.
            if (folder.Local_Address != null)
            {
                foreach (File_Info_Model FIM in list)
                {
                    FIM.Local_Address = folder.Local_Address;
                    foreach (string strPath in FIM.PathNumberList)
                    {
                        if (strPath != "")
                        {
                            foreach (File_Info_Model ancestor in list)
                            {
                                if (strPath == ancestor.File_ID)
                                {
                                    FIM.Local_Address = FIM.Local_Address + "\\" + ancestor.File_Name;
                                }
                            }
                        }
                    }
                    FIM.Local_Address = FIM.Local_Address + "\\" + FIM.File_Name;
                    if (!IsInsideFolder(folder.Local_Address, FIM.Local_Address))
                    {
                        FIM.Local_Address = null;
                    }
                }
            }
            // As with Get_File_Info, a success result replaces Entity with the total and the list.
            // Search adds no synthetic backup entry.
            SR.Entity = new KeyValuePair<Int64, List<File_Info_Model>>(total, list);
            return SR;
        }

        /// <summary>
        /// 获取文件类型
        /// </summary>
        /// <param name="file_type"></param>
        /// <param name="file_ext"></param>
        /// <returns></returns>
        public static string Get_Type(string file_type, string file_ext)
        {
            // The extension must be lowercase to match: "PDF" falls through to "other", while
            // Get_Image lowercases before comparing. The checks run top to bottom, so "avi" is a
            // video because no earlier branch lists it.
            if (file_type == "folder")
            {
                return "folder";
            }
            else if (file_ext == "xls" || file_ext == "xlsx" || file_ext == "html" || file_ext == "pdf" || file_ext == "ppt" || file_ext == "pptx" || file_ext == "txt" || file_ext == "doc" || file_ext == "docx")
            {
                return "document";
            }
            else if (file_ext == "ai" || file_ext == "gif" || file_ext == "jpg" || file_ext == "png" || file_ext == "psd")
            {
                return "image";
            }
            else if (file_ext == "mp3")
            {
                return "music";
            }
            else if (file_ext == "mp4" || file_ext == "avi")
            {
                return "video";
            }
            else
            {
                return "other";
            }
        }

        /// <summary>
        /// 获取文件对应的缩列图
        /// </summary>
        /// <param name="file_type"></param>
        /// <param name="file_ext"></param>
        /// <returns></returns>
        public static string Get_Image(string file_type, string file_ext)
        {
            if (file_type == "folder")
            {
                return "pack://application:,,,/valrarex;component/Resources/Main文件夹.png";
            }
            else
            {
                // Each extension listed here has a matching icon named {ext}.png among the
                // application's resources. The list includes "unknow", whose icon is also the
                // fallback.
                string[] strExts = new string[] {  "7z" ,"acc" ,"adt" ,"ai" ,"amr" ,"ape" ,"arj" ,"asf" ,"asm" ,"avi" ,"bak" ,"bas" ,"bat" ,"bmp" ,"c" ,"cdr" ,
                    "cmd" ,"com" ,"dat" ,"dll" ,"doc" ,"docx" ,"dxf" ,"eps" ,"exe" ,"exif" ,"flac" ,"flv" ,"for" ,"fpx" ,"gif" ,"gp" ,"gzip" ,
                    "hlp" ,"html" ,"int" ,"ios-jx"   ,"ios" ,"jar" ,"jpeg" ,"jpg" ,"lib" ,"lst" ,"mid" ,"mkv" ,"mov" ,"mp3" ,"mp4" ,"mpeg" ,"msg" ,
                    "obj" ,"pas" ,"pcd" ,"pcx" ,"pdf" ,"png" ,"ppt" ,"pptx" ,"psd" ,"ra" ,"rar" ,"rm" ,"rmvb" ,"svg" ,"swf" ,"sys" ,"tar" ,"tex" ,
                    "tga" ,"tmp" ,"txt" ,"ufo" ,"umd" ,"unknow" ,"wave" ,"webp" ,"wki" ,"wma" ,"wmv" ,"wps" ,"xls" ,"xlsx" ,"zip" };

                // The extension is lowercased, so "PNG" resolves to png.png. The search is a
                // straight linear scan, and the first exact match builds a pack URI.
                string ext = file_ext.ToLower();
                for (int i = 0; i < strExts.Length; i++)
                {
                    if (strExts[i] == ext)
                    {
                        return "pack://application:,,,/valrarex;component/Resources/" + ext + ".png";
                    }
                }
                // Extensions with no icon, including an empty one, use the generic unknow.png
                // icon.
                return "pack://application:,,,/valrarex;component/Resources/unknow.png";
            }
        }

        /// <summary>
        /// URL编码请求参数
        /// </summary>
        /// <param name="urlDic"></param>
        /// <returns></returns>
        public static string Urlencod(Dictionary<string, string> urlDic)
        {
            // Pairs with a null value are skipped and nothing is escaped, so values must already
            // be URL-encoded. The order is the dictionary's enumeration order, e.g. {a:"1",
            // b:null, c:"x"} gives "&a=1&c=x" before the leading "&" is removed.
            string query = "";
            foreach (KeyValuePair<string, string> param in urlDic)
            {
                if(param.Value!=null)
                query = query + "&" + param.Key + "=" + param.Value;
            }
            if (query != "")
            {
                // The leading "&" from the first pair is removed. An empty dictionary, or one with
                // only null values, gives an empty string.
                query = query.Remove(0, 1);
            }
            return query;
        }

        /// <summary>
        /// 输入文本 是否符合 规则
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool NameText(string name)
        {
            bool isCheck = true;
            string[] invalidChars = new string[] { "/", "\\", ":", "*", "?", "\"", "<", ">", "|" };
            // Checks run in order: empty, longer than 100 UTF-16 characters, any of the nine
            // characters Windows forbids in file names, then a leading dot. A 101-character name
            // fails even when its characters are allowed.
            if (name == "")
            {
                isCheck = false;
            }
            else if (name.Length > 100)
            {
                isCheck = false;
            }
            else
            {
                foreach (string invalidChar in invalidChars)
                {
                    if (name.Contains(invalidChar))
                    {
                        isCheck = false;
                        break;
                    }
                }
                // Indexing the first character is reached only for non-empty names, so it cannot
                // go out of range. A hidden-style name such as ".env" is rejected.
                if (name.ToCharArray()[0]== '.')
                {
                    isCheck = false;
                }
            }
            if (!isCheck)
            {
                // A rejected name shows a modal message box listing the rules before false is
                // returned. Callers only need to stop on false and must not show their own error
                // too.
                MessageBox.Show("输入有误！名称格式要求：\r\n1、不能为空\r\n2、长度为1-100个字符\r\n3、禁用特殊字符/ \\ : * ? \" < > |\r\n4、不能以 . 号开头", "提示", MessageBoxButton.OK);
            }
            return isCheck;
        }

        /// <summary>
        /// 复制，移动，删除操作
        /// </summary>
        /// <param name="action"></param>
        /// <param name="number"></param>
        /// <param name="disk_type"></param>
        /// <param name="FIM"></param>
        /// <returns></returns>
        public static ServeRespone Operation(string action, string number,string disk_type,ObservableCollection<File_Info_Model>FIM)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            // Each selected item becomes {"number": ID, "type": "folder" or "file"}. Every
            // non-folder type, such as document or image, is sent as "file".
            foreach (File_Info_Model fim in FIM)
            {
                Dictionary<string, string> pairs = new Dictionary<string, string>();
                pairs.Add("number", fim.File_ID);
                pairs.Add("type", fim.Type == "folder" ? "folder" : "file");
                list.Add(pairs);
            }
            paramsList.Add("action", action);
            // The destination folder follows the same root mapping as Creat_Folder: "B_0" becomes
            // "0" with disk_type backup, and "0" adds disk_type cloud. action names the operation,
            // such as copy, move or delete, and is passed as given.
            paramsList.Add("number", number == "B_0" ? "0" : number);
            if (number == "B_0")
            {
                paramsList.Add("disk_type", "backup");
            }
            else if (number == "0")
            {
                paramsList.Add("disk_type", "cloud");
            }
            paramsList.Add("files_list", JsonConvert.SerializeObject(list));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "operationFileOrFolder", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 删除我创建的分享
        /// </summary>
        /// <param name="LSM"></param>
        /// <returns></returns>
        public static ServeRespone ShareDelete(List<ShareModel> LSM)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            List<string> list = new List<string>();
            foreach (ShareModel share in LSM)
            {
                list.Add(share.Share_Number);
            }
            // All selected shares go in one request as a JSON array of share numbers. An empty
            // list sends [].
            paramsList.Add("share_list", JsonConvert.SerializeObject(list));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/delete", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 删除分享到我这的分享
        /// </summary>
        /// <param name="LSM"></param>
        /// <returns></returns>
        public static ServeRespone ShareFMDelete(List<ShareModel> LSM)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            List<string> list = new List<string>();
            foreach (ShareModel share in LSM)
            {
                list.Add(share.Share_Number);
            }
            paramsList.Add("share_list", JsonConvert.SerializeObject(list));
            // The first share's type decides the whole request, so the list must not be empty. For
            // "user" shares the current user's number is added as sharer_target_number, and the
            // same share/delete endpoint then removes only the current user's own receipt of the
            // share.
            if(LSM[0].Share_Type == "user")
            {
                paramsList.Add("sharer_target_number", MainWindow.User.User_Number);
            }
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/delete", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 搜索指定范围员工
        /// </summary>
        /// <param name="SearchStr"></param>
        /// <returns></returns>
        public static ServeRespone SearchUser(string SearchStr)
        {
            List<UserModel> L_UM = new List<UserModel>();
            Dictionary<string,string>paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("username", SearchStr);
            // The search text is sent as the username parameter without URL encoding here, unlike
            // searchName in the listing methods.
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "userSearch", paramsHttpHead, paramsList);
            if(SR.Status_Code == "200")
            {
                // A successful response's Entity is a plain array of user objects. Each must have
                // user_number, avatar, name, gender and email.
                ArrayList users = SR.Entity as ArrayList;
                foreach (Dictionary<string, object> user in users)
                {
                    UserModel UM = new UserModel();
                    UM.User_Number = user["user_number"].ToString();
                    UM.Avatar = user["avatar"].ToString();
                    UM.Name = user["name"].ToString();
                    UM.Gender = user["gender"].ToString();
                    UM.Email = user["email"].ToString();
                    L_UM.Add(UM);
                }
            }
            // Entity is always replaced with the list. On failure callers get an empty list and
            // must read Status_Code and Message to tell an error from no matches.
            SR.Entity = L_UM;
            return SR;
        }

        /// <summary>
        /// 寻找群组
        /// </summary>
        /// <returns></returns>
        public static ServeRespone FindUserGroup(string tags=null)
        {
            List<GroupModel> L_GM = new List<GroupModel>();
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // Only groups whose review state is "adopt" are requested. The tags argument is not
            // sent.
            paramsList.Add("group_review", "adopt");
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "groups", paramsHttpHead, paramsList);
            if (SR.Status_Code == "200")
            {
                // Groups come under the "datas" key of the entity, not as a bare array as in
                // SearchUser. Only name and number are kept.
                ArrayList groups = (SR.Entity as Dictionary<string, object>)["datas"] as ArrayList;
                foreach (Dictionary<string, object> group in groups)
                {
                    GroupModel GM = new GroupModel();
                    GM.Group_Name = group["group_name"].ToString();
                    GM.Group_Number = group["group_number"].ToString();
                    L_GM.Add(GM);
                }
            }
            // As in SearchUser, Entity becomes a list of groups, empty on failure, so callers must
            // check Status_Code.
            SR.Entity = L_GM;
            return SR;
        }

        /// <summary>
        /// 检测当前Token是否有效
        /// </summary>
        /// <returns></returns>
        public static ServeRespone IsEfficacy()
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // Sends only the current token to check/token. Callers judge validity from
            // Status_Code, and ExceptionMessage handles the codes that end the session.
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "check/token", paramsHttpHead, paramsList);
        }


        /// <summary>
        /// 获取临时token
        /// </summary>
        /// <returns></returns>
        public static ServeRespone GetTempToken()
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // The current token is exchanged at temp/token for a short-lived one, returned in the
            // raw response.
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "temp/token", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取临时票据
        /// </summary>
        /// <param name="ClientID"></param>
        /// <returns></returns>
        public static ServeRespone GetTicket(string ClientID)
        {
            // No auth header is sent, because Login calls this before any token exists. Only the
            // client ID goes in the query.
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("clientid", ClientID);
            
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "client/tempticket", paramsHttpHead, paramsList);
            
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            Dictionary<string, object>paramsSR = SR.Entity as Dictionary<string, object>;
            // On success the ticket and its expiry are stored in MainWindow.ClientS, where Login
            // reads the ticket. expires is parsed with DateTime.Parse using the current culture. A
            // failed response leaves both fields unchanged.
            MainWindow.ClientS.TempTicket = paramsSR["tempticket"].ToString();
            MainWindow.ClientS.TempTicketExpires = DateTime.Parse(paramsSR["expires"].ToString());
            return SR;
        }

        /// <summary>
        /// 获取设备秘钥和app签名Key
        /// </summary>
        /// <returns></returns>
        public static ServeRespone ClientInfo()
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("client_terminal_type", "pc_client");
            paramsList.Add("client_version", ClientSystem.Version);
            // The same client/info request is posted twice with the same parameters, and only the
            // second call's response is returned. No auth header is sent, and the version comes
            // from ClientSystem.Version.
            MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "client/info", paramsHttpHead, paramsList);

            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "client/info", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取设备秘钥和app签名Key-开发环境调用
        /// </summary>
        /// <returns></returns>
        public static ServeRespone ClientInfo2()
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("client_terminal_type", "pc_client");
            paramsList.Add("client_version", ClientSystem.Version);
            // Same request as ClientInfo against the test/client/info path, also posted twice with
            // the second response returned.
            MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "test/client/info", paramsHttpHead, paramsList);

            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "test/client/info", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// Tells the server to end the session and ignores the response. MainWindow.User keeps its
        /// token, so local state is not cleared here.
        /// </summary>
        public static void Logout()
        {
            Dictionary<string, string>paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "logout", paramsHttpHead, paramsList);
        }


        /// <summary>
        /// 文件预览可进行的操作
        /// </summary>
        /// <param name="fileExt"></param>
        /// <returns></returns>
        public static string ReadOrEditOrPlay(string fileExt)
        {
            // Each extension list is matched exactly against the lowercased extension, and each of
            // the three slots is filled on its own. Office formats give both read and edit.
            string read = "";
            string[] reads = new string[] { "xls", "xlsx", "doc", "docx", "ppt", "pptx" };
            foreach (string rea in reads)
            {
                if (fileExt.ToLower() == rea)
                {
                    read = "read";
                    break;
                }
            }

            string edit = "";
            string[] edits = new string[] { "doc", "docx", "xls", "xlsx", "ppt", "pptx" };
            foreach (string eds in edits)
            {
                if (fileExt.ToLower() == eds)
                {
                    edit = "edit";
                    break;
                }
            }

            string play = "";
            // Some entries appear more than once. Since the loop stops at the first match, that
            // changes nothing.
            string[] plays = new string[]
            {"jpg","jpeg","ico","gif","png","bmp","mp3","mp4","avi","mkv","mov","flv","wmv","rmvb","rm","vob",
                    "3gp","avi","ac3","adx","aiff","alaw","amr","asf","ass","ast","au","bit","caf","cavsvideo","m4v",
                    "microdvd","mjpeg","mlp","mmf","mp3","mpeg","mpegts","mulaw","mxf","nut","ogg","oma","rawvideo",
                    "realtext","rm","roq","rso","rtp","rtsp","s16be","s16le","s24be","s24le","s32be","s32le","s8","sap",
                    "sap","smjpeg","sox","spdif","yuv4mpegpipe","3gp","mkv","wmv","mpg","pss","pva","tpr","vob","mov","f4v","dat","ts","mts"
            };
            foreach (string pls in plays)
            {
                if (fileExt.ToLower()==pls)
                {
                    play = "play";
                    break;
                }
            }
            // The result always has exactly two slashes, so splitting it gives three slots. For
            // example "docx" gives "read/edit/", "mp4" gives "//play" and "zip" gives "//", which
            // the preview code scans for read, edit or play.
            return read + "/" + edit + "/" + play;
        }


        /// <summary>
        /// 连接断开事件
        /// </summary>
        /// <param name="sender"></param>
        public static void OnConnectedCloss(Object sender)
        {
            // Shutdown runs first so the WPF application begins closing, then the Windows Forms
            // Restart call starts a new instance of the executable. The object parameter matches
            // SendOrPostCallback so the method can be posted to the main thread.
            Application.Current.Shutdown();
            System.Windows.Forms.Application.Restart();
        }

        /// <summary>
        /// 异常弹窗提示
        /// </summary>
        /// <param name="SR"></param>
        /// <param name="window"></param>
        public static void ExceptionMessage(ServeRespone SR, Window window=null)
        {
            // The message box appears only once MainWindow.MP is set, so errors reported before
            // that are not shown.
            if(MainWindow.MP != null)
            {
                MessageBox.Show(SR.Message, "提示", MessageBoxButton.OK);
            }
            // Codes 4011 to 4015, 4017 and 4018 end the session with the same steps, while 4016
            // and any other code only show the message. Each of these codes restarts the program
            // only when MainWindow.CloseProgre("关闭") returns true.
            switch (SR.Status_Code)
            {
                case "4011":
                    if(MainWindow.MP != null)
                    {
                        if (MainWindow.CloseProgre("关闭"))
                        {
                            // The restart is posted to MainWindow.mainThreadSynContext rather than
                            // called directly, so Shutdown and Restart run on the UI thread even
                            // when the error was handled on a worker thread.
                            MainWindow.mainThreadSynContext.Post(new SendOrPostCallback(OnConnectedCloss), null);
                        }
                    }
                    break;
                case "4012":
                    if (MainWindow.MP != null)
                    {
                        if (MainWindow.CloseProgre("关闭"))
                        {
                            MainWindow.mainThreadSynContext.Post(new SendOrPostCallback(OnConnectedCloss), null);
                        }
                    }
                    break;
                case "4013":
                    if (MainWindow.MP != null)
                    {
                        if (MainWindow.CloseProgre("关闭"))
                        {
                            MainWindow.mainThreadSynContext.Post(new SendOrPostCallback(OnConnectedCloss), null);
                        }
                    }
                    break;
                case "4014":
                    if (MainWindow.MP != null)
                    {
                        if (MainWindow.CloseProgre("关闭"))
                        {
                            MainWindow.mainThreadSynContext.Post(new SendOrPostCallback(OnConnectedCloss), null);
                        }
                    }
                    break;
                case "4015":
                    if (MainWindow.MP != null)
                    {
                        if (MainWindow.CloseProgre("关闭"))
                        {
                            MainWindow.mainThreadSynContext.Post(new SendOrPostCallback(OnConnectedCloss), null);
                        }
                    }
                    break;
                case "4017":
                    if (MainWindow.MP != null)
                    {
                        if (MainWindow.CloseProgre("关闭"))
                        {
                            MainWindow.mainThreadSynContext.Post(new SendOrPostCallback(OnConnectedCloss), null);
                        }
                    }
                    break;
                case "4018":
                    if (MainWindow.MP != null)
                    {
                        if (MainWindow.CloseProgre("关闭"))
                        {
                            MainWindow.mainThreadSynContext.Post(new SendOrPostCallback(OnConnectedCloss), null);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 获取文件上传URL
        /// </summary>
        /// <param name="LFM"></param>
        /// <returns></returns>
        public static ServeRespone GetUpLoadUrl(Load_File_Model LFM)
        {
            Dictionary<string, string>paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // The storage name saved by Login from the login response picks the storage target for
            // the upload URL, so Login must have finished first.
            paramsList.Add("storage", MainWindow.User.Storage); //获取指定存储的URL
            // Only the file name is URL-encoded. Size and fingerprint are plain text, and
            // fingerprint is the upload hash the server can use to match an existing upload.
            paramsList.Add("file_name", HttpUtility.UrlEncode(LFM.File_Name));
            paramsList.Add("byte", LFM.File_Size.ToString());
            paramsList.Add("fingerprint", LFM.UpLoadHash);
            // The target folder follows the usual root mapping: "B_0" adds disk_type backup and
            // goes into the path as "0", while "0" adds disk_type cloud.
            if (LFM.Father_ID == "B_0")
            {
                paramsList.Add("disk_type", "backup");
            }
            if (LFM.Father_ID == "0")
            {
                paramsList.Add("disk_type", "cloud");
            }
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "file/" + (LFM.Father_ID == "B_0" ? "0" : LFM.Father_ID), paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取文件下载URL
        /// </summary>
        /// <param name="L_FIM"></param>
        /// <returns></returns>
        public static ServeRespone GetDownLoad_Url(List<File_Info_Model> L_FIM)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string>paramsList = new Dictionary<string, string>();          
            List<string> ListStr = new List<string>();
            foreach (File_Info_Model FIM in L_FIM)
            {
                ListStr.Add(FIM.File_ID);
            }
            // File IDs go as one JSON array, so one request asks for the download URLs of all
            // selected items. The raw response holds the addresses.
            paramsList.Add("files_list", JsonConvert.SerializeObject(ListStr));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "download", paramsHttpHead, paramsList);

        }

        /// <summary>
        /// 查询指定文件断点续传的分片详情
        /// </summary>
        /// <param name="LFM"></param>
        /// <returns></returns>
        public static ServeRespone GetBreakPointDetails(Load_File_Model LFM)
        {
            Dictionary<string, string>paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string>paramsList = new Dictionary<string, string>();
            // The chunk state of an interrupted upload is looked up by the upload token alone. The
            // token must have been set on the model before this call.
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "file/swift/" + LFM.Upload_token, paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 删除分片（支持批量）
        /// </summary>
        /// <param name="parlist"></param>
        /// <returns></returns>
        public static ServeRespone DeleteChunk(List<Dictionary<string, string>> parlist)
        {
            Dictionary<string, string>paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string>paramsList = new Dictionary<string, string>();
            // The chunk descriptors are sent as one JSON array under paramslist, through
            // ServeHttp.Post as UpLoadOver does, not Post_Serve.
            paramsList.Add("paramslist", JsonConvert.SerializeObject(parlist));
            return MainWindow.ServeHttp.Post(Properties.Resources.Url1 + "file/swift/batch/delete", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 文件上传成功回调
        /// </summary>
        /// <param name="LFM"></param>
        /// <returns></returns>
        public static ServeRespone UpLoadOver(Load_File_Model LFM)
        {
            Dictionary<string, string>paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // Completion is signalled with the upload token only, so the same model's Upload_token
            // must still be set when the last chunk is done.
            paramsList.Add("upload_token", LFM.Upload_token);
            return MainWindow.ServeHttp.Post(Properties.Resources.Url1 + "file/complete", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取分享列表
        /// </summary>
        /// <param name="shareType"></param>
        /// <param name="Tags"></param>
        /// <param name="searchName"></param>
        /// <param name="Offset"></param>
        /// <param name="Limit"></param>
        /// <param name="groupNumber"></param>
        /// <returns></returns>
        public static ServeRespone GetShareList(string shareType, string Tags, string searchName,
            string Offset, string Limit,string groupNumber="0")
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // Every parameter is added even when null, and group_number defaults to "0". Null
            // values reach ServeHttp as they are.
            paramsList.Add("group_number", groupNumber);
            paramsList.Add("share_type", shareType);
            paramsList.Add("tags", Tags);
            paramsList.Add("search_name", searchName);
            paramsList.Add("offset", Offset);
            paramsList.Add("limit", Limit);
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "share/list", paramsHttpHead, paramsList);
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            List<ShareModel> list = new List<ShareModel>();
            ArrayList alist = (SR.Entity as Dictionary<string ,object>)["datas"] as ArrayList;
            long total = Convert.ToInt64((SR.Entity as Dictionary<string, object>)["total"]);
            foreach (Dictionary<string,object>item in alist)
            {
                ShareModel SM = new ShareModel();
                SM.Share_Number = item["share_number"].ToString();
                SM.Share_Url = item["share_url"].ToString();
                SM.Share_Title = item["share_title"].ToString();
                SM.Share_Description = item["share_description"]==null?"": item["share_description"].ToString();
                SM.Share_View_Count = item["share_view_count"].ToString();
                SM.Share_Type = item["share_type"].ToString();
                SM.Share_Created_Time = item["share_created_date"].ToString();
                SM.Share_Creater_Number = item["share_creater_number"].ToString();
                SM.Share_Creater_Username = item["share_creater_username"].ToString();
                SM.Share_Creater_Name = item["share_creater_name"].ToString();
                SM.IsForMeShare = false;
                SM.Share_Sharers = "";
                // Sharer names are built only for user and group shares. Other types keep an empty
                // Share_Sharers.
                if(SM.Share_Type == "user"|| SM.Share_Type == "group")
                {
                    if(item["share_sharers"] as ArrayList==null)
                    {
                        // share_sharers may be a single object instead of an array. Then only the
                        // name is taken, and ShareIDList stays unfilled.
                        SM.Share_Sharers = (item["share_sharers"] as Dictionary<string, object>)["sharer_name"].ToString();
                    }
                    else
                    {
                        foreach (Dictionary<string,object> sharer in item["share_sharers"] as ArrayList)
                        {
                            // Names are joined with a full-width comma, and each sharer's number
                            // is added to ShareIDList, which Edit_Share_Run-style callers can use
                            // as the target list.
                            SM.Share_Sharers += Convert.ToString(sharer["sharer_name"]) + "，";
                            SM.ShareIDList.Add(sharer["sharer_number"].ToString());
                        }
                        // The trailing comma is removed, e.g. names A and B give "A，B". An empty
                        // array leaves "", so Remove is not called on an empty string.
                        if(SM.Share_Sharers != "")
                        SM.Share_Sharers = SM.Share_Sharers.Remove(SM.Share_Sharers.Length - 1);
                    }
                }
                SM.share_constraint = new share_constraint();
                if(item.ContainsKey("share_constraint"))
                {
                    // ip and host become string lists, or null when not arrays. date goes through
                    // Convert.ToString, so a JSON null becomes "". password uses ToString and must
                    // be non-null when a constraint is present.
                    SM.share_constraint.ip = ((item["share_constraint"] as Dictionary<string, object>)["ip"] as ArrayList)?.OfType<string>().ToList();
                    SM.share_constraint.host = ((item["share_constraint"] as Dictionary<string, object>)["host"] as ArrayList)?.OfType<string>().ToList();
                    SM.share_constraint.date = Convert.ToString((item["share_constraint"] as Dictionary<string, object>)["date"]);
                    SM.share_constraint.password = (item["share_constraint"] as Dictionary<string, object>)["password"].ToString();
                }                
                list.Add(SM);
            }
            // On success Entity becomes the total and the list of shares, as in the file listings.
            SR.Entity = new KeyValuePair<Int64, List<ShareModel>>(total,list);
            return SR;
        }

        /// <summary>
        /// 获取分享到我的文件列表
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="shareType"></param>
        /// <param name="Tags"></param>
        /// <param name="searchName"></param>
        /// <param name="Offset"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public static ServeRespone GetShareMeList(string Token,string shareType, string Tags,
            string searchName,string Offset,string Limit)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_type", shareType);
            paramsList.Add("tags", Tags);
            paramsList.Add("search_name", searchName);
            // offset and limit are optional here, unlike GetShareList. The Token argument is not
            // sent, and the header uses MainWindow.User.Token.
            if (Offset != null)
            {
                paramsList.Add("offset", Offset);
            }
            if (Limit != null)
            {
                paramsList.Add("limit", Limit);
            }
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "share/user/list", paramsHttpHead, paramsList);
            if (SR.Status_Code != "200")
            {
                return SR;
            }
            List<ShareModel> list = new List<ShareModel>();
            ArrayList alist = (SR.Entity as Dictionary<string, object>)["datas"] as ArrayList;
            long total = Convert.ToInt64((SR.Entity as Dictionary<string, object>)["total"]);
            foreach (Dictionary<string, object> item in alist)
            {
                ShareModel SM = new ShareModel();
                SM.Share_Number = item["share_number"].ToString();
                SM.Share_Url = item["share_url"].ToString();
                SM.Share_Title = item["share_title"].ToString();
                SM.Share_Description = item["share_description"] == null ? "" : item["share_description"].ToString();
                SM.Share_View_Count = item["share_view_count"].ToString();
                SM.Share_Type = item["share_type"].ToString();
                SM.Share_Created_Time = item["share_created_date"].ToString();
                SM.Share_Creater_Number = item["share_creater_number"].ToString();
                SM.Share_Creater_Username = item["share_creater_username"].ToString();
                SM.Share_Creater_Name = item["share_creater_name"].ToString();
                // Marking shares as received is what routes their previews, listings and downloads
                // to the share/target and share/preview endpoints in the other methods.
                SM.IsForMeShare = true;
                SM.Share_Sharers = "";
                if (SM.Share_Type == "user" || SM.Share_Type == "group")
                {
                    if (item["share_sharers"] as ArrayList == null)
                    {
                        SM.Share_Sharers = (item["share_sharers"] as Dictionary<string, object>)["sharer_name"].ToString();
                    }
                    else
                    {
                        foreach (Dictionary<string, object> sharer in item["share_sharers"] as ArrayList)
                        {
                            SM.Share_Sharers += Convert.ToString(sharer["sharer_name"]) + "，";
                            SM.ShareIDList.Add(sharer["sharer_number"].ToString());
                        }
                        if (SM.Share_Sharers != "")
                            SM.Share_Sharers = SM.Share_Sharers.Remove(SM.Share_Sharers.Length - 1);
                    }
                }
                SM.share_constraint = new share_constraint();
                if (item.ContainsKey("share_constraint"))
                {
                    SM.share_constraint.ip = ((item["share_constraint"] as Dictionary<string, object>)["ip"] as ArrayList)?.OfType<string>().ToList();
                    SM.share_constraint.host = ((item["share_constraint"] as Dictionary<string, object>)["host"] as ArrayList)?.OfType<string>().ToList();
                    SM.share_constraint.date = Convert.ToString((item["share_constraint"] as Dictionary<string, object>)["date"]);
                    SM.share_constraint.password = (item["share_constraint"] as Dictionary<string, object>)["password"].ToString();
                }                   
                list.Add(SM);
            }
            SR.Entity = new KeyValuePair<Int64, List<ShareModel>>(total, list);
            return SR;
        }
        /// <summary>
        /// 获取指定share_number信息
        /// </summary>
        /// <param name="share_number"></param>
        /// <returns></returns>
        public static ServeRespone GetShareInfo(string share_number)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_number", share_number);
            // The share number travels in the query of a GET to share/info, and the raw response
            // is returned.
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1+"share/info", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取分享到我的指定的share_number信息
        /// </summary>
        /// <returns></returns>
        public static ServeRespone GetFMShareInfo(string share_number, share_constraint share_constraint)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_number", share_number);
            // Received shares need their constraint sent back as JSON, so this uses a POST to
            // share/target/info/, with the trailing slash, instead of the GET used by
            // GetShareInfo.
            paramsList.Add("share_constraint", JsonConvert.SerializeObject(share_constraint));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/target/info/", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取指定分享中文件集
        /// </summary>
        /// <param name="Share_Number"></param>
        /// <param name="Share_Resource_Number"></param>
        /// <param name="is_rec"></param>
        /// <param name="share_constraint"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ServeRespone Get_SFI(string Share_Number, string Share_Resource_Number,bool is_rec, share_constraint share_constraint, string path = null)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_number", Share_Number);
            paramsList.Add("share_resource_number", Share_Resource_Number);
            paramsList.Add("is_rec", is_rec?"true":"false");
            // The constraint JSON is URL-encoded because it travels in a GET query. Get_SFI_FM
            // posts the same JSON unencoded in the body.
            paramsList.Add("share_constraint", HttpUtility.UrlEncode(JsonConvert.SerializeObject(share_constraint)));
            ServeRespone SR = MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "share/resource/list", paramsHttpHead, paramsList);
            List<File_Info_Model> list = new List<File_Info_Model>();
            if (SR.Status_Code == "200")
            {
                // Here the entity is a bare array of resources, not the total/datas object of the
                // folder listing. Disk type, hash, history and share count are not set on these
                // models.
                ArrayList alist = SR.Entity as ArrayList;
                foreach (Dictionary<string, object> item in alist)
                {
                    File_Info_Model FIM = new File_Info_Model();
                    FIM.File_ID = item["number"].ToString();
                    FIM.Father_ID = item["parent_number"].ToString();
                    FIM.DisplayIco = Get_Image(item["type"].ToString(), item["file_ext"].ToString());
                    FIM.Type = item["type"].ToString() == "folder" ? "folder" : item["file_type"].ToString();
                    FIM.File_Name = item["file_ext"].ToString() == "" ? item["name"].ToString() : item["name"] + "." + item["file_ext"];
                    FIM.File_T_Name = item["name"].ToString();
                    FIM.File_Ext = item["file_ext"].ToString();
                    FIM.Local_Address = null;
                    if (FIM.Type != "folder")
                    {
                        FIM.File_Size = Convert.ToInt64(item["bytes"]);
                    }
                    Decimal size = FIM.File_Size;
                    if (FIM.Type == "folder")
                    {
                        FIM.File_Size_Display = "- -";
                    }
                    else if (size > 0 && size < 1024)
                    {
                        FIM.File_Size_Display = "1KB";
                    }
                    else
                    {
                        FIM.File_Size_Display = size > 1024 * 1024 * 1024 ? Math.Round(size / (1024 * 1024 * 1024), 2) + "GB" :
                                   size > 1024 * 1024 ? Math.Round(size / (1024 * 1024), 2) + "MB" : Math.Round(size / 1024) + "KB";
                    }
                    FIM.Last_Alter_Time = item["last_update_date"].ToString();
                    FIM.IsChecked = false;
                    FIM.IsLock = Convert.ToBoolean(item["is_lock"]);
                    if (FIM.IsLock)
                    {
                        FIM.Lock_Reason = item["lock_reason"] == null ? "" : item["lock_reason"].ToString();
                    }
                    FIM.ReadOrEditOrPlay = ReadOrEditOrPlay(FIM.File_Name.Split('.')[FIM.File_Name.Split('.').Length-1]).Split('/');
                    FIM.Transcode_Status = FIM.File_Ext.Equals("3gp", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("avi", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("mov", StringComparison.OrdinalIgnoreCase) ? item["transcode_status"].ToString() : "none";
                    FIM.PathNumberList = item["parent_path_number"].ToString().Split('/').ToList();
                    list.Add(FIM);
                }
                // path plays the role of the folder's local address in Get_File_Info. Without it
                // every Local_Address stays null, and entries resolving outside it also end up
                // null.
                if (path != null)
                {
                    foreach (File_Info_Model FIM in list)
                    {
                        FIM.Local_Address = path;
                        foreach (string strPath in FIM.PathNumberList)
                        {
                            if (strPath != "")
                            {
                                foreach (File_Info_Model ancestor in list)
                                {
                                    if (strPath == ancestor.File_ID)
                                    {
                                        FIM.Local_Address = FIM.Local_Address + "\\" + ancestor.File_Name;
                                    }
                                }
                            }
                        }
                        FIM.Local_Address = FIM.Local_Address + "\\" + FIM.File_Name;
                        if (!IsInsideFolder(path, FIM.Local_Address))
                        {
                            FIM.Local_Address = null;
                        }
                    }
                }


            }
            // Entity is always replaced with the list, empty on failure, and there is no total, so
            // callers must check Status_Code before treating an empty list as an empty share.
            SR.Entity = list;
            return SR;
        }

        /// <summary>
        /// 获取分享到我的指定的文件集
        /// </summary>
        /// <returns></returns>
        public static ServeRespone Get_SFI_FM(string Share_Number, string Share_Resource_Number, bool is_rec, share_constraint share_constraint, string path = null)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_number", Share_Number);
            paramsList.Add("share_resource_number", Share_Resource_Number);
            paramsList.Add("is_rec", is_rec ? "true" : "false");
            // The list of a received share is fetched by POST to share/target/resource/list with
            // the constraint JSON in the body. The conversion below is the same as in Get_SFI.
            paramsList.Add("share_constraint", JsonConvert.SerializeObject(share_constraint));
            ServeRespone SR = MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/target/resource/list", paramsHttpHead, paramsList);
            List<File_Info_Model> list = new List<File_Info_Model>();
            if (SR.Status_Code == "200")
            {
                ArrayList alist = SR.Entity as ArrayList;
                foreach (Dictionary<string, object> item in alist)
                {
                    File_Info_Model FIM = new File_Info_Model();
                    FIM.File_ID = item["number"].ToString();
                    FIM.Father_ID = item["parent_number"].ToString();
                    FIM.DisplayIco = Get_Image(item["type"].ToString(), item["file_ext"].ToString());
                    FIM.Type = item["type"].ToString() == "folder" ? "folder" : item["file_type"].ToString();
                    FIM.File_Name = item["file_ext"].ToString() == "" ? item["name"].ToString() : item["name"] + "." + item["file_ext"];
                    FIM.File_T_Name = item["name"].ToString();
                    FIM.File_Ext = item["file_ext"].ToString();
                    FIM.Local_Address = null;
                    if (FIM.Type != "folder")
                    {
                        FIM.File_Size = Convert.ToInt64(item["bytes"]);
                    }
                    Decimal size = FIM.File_Size;
                    if (FIM.Type == "folder")
                    {
                        FIM.File_Size_Display = "- -";
                    }
                    else if (size > 0 && size < 1024)
                    {
                        FIM.File_Size_Display = "1KB";
                    }
                    else
                    {
                        FIM.File_Size_Display = size > 1024 * 1024 * 1024 ? Math.Round(size / (1024 * 1024 * 1024), 2) + "GB" :
                                   size > 1024 * 1024 ? Math.Round(size / (1024 * 1024), 2) + "MB" : Math.Round(size / 1024) + "KB";
                    }
                    FIM.Last_Alter_Time = item["last_update_date"].ToString();
                    FIM.IsChecked = false;
                    FIM.IsLock = Convert.ToBoolean(item["is_lock"]);
                    if (FIM.IsLock)
                    {
                        FIM.Lock_Reason = item["lock_reason"] == null ? "" : item["lock_reason"].ToString();
                    }
                    FIM.ReadOrEditOrPlay = ReadOrEditOrPlay(FIM.File_Name.Split('.')[FIM.File_Name.Split('.').Length-1]).Split('/');
                    FIM.Transcode_Status = FIM.File_Ext.Equals("3gp", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("avi", StringComparison.OrdinalIgnoreCase) || FIM.File_Ext.Equals("mov", StringComparison.OrdinalIgnoreCase) ? item["transcode_status"].ToString() : "none";
                    FIM.PathNumberList = item["parent_path_number"].ToString().Split('/').ToList();
                    list.Add(FIM);
                }
                if (path != null)
                {
                    foreach (File_Info_Model FIM in list)
                    {
                        FIM.Local_Address = path;
                        foreach (string strPath in FIM.PathNumberList)
                        {
                            if (strPath != "")
                            {
                                foreach (File_Info_Model ancestor in list)
                                {
                                    if (strPath == ancestor.File_ID)
                                    {
                                        FIM.Local_Address = FIM.Local_Address + "\\" + ancestor.File_Name;
                                    }
                                }
                            }
                        }
                        FIM.Local_Address = FIM.Local_Address + "\\" + FIM.File_Name;
                        if (!IsInsideFolder(path, FIM.Local_Address))
                        {
                            FIM.Local_Address = null;
                        }
                    }
                }


            }
            // As in Get_SFI, Entity is always the converted list, empty on failure.
            SR.Entity = list;
            return SR;
        }

        /// <summary>
        /// 创建分享
        /// </summary>
        /// <param name="Share_Title"></param>
        /// <param name="Resource_List"></param>
        /// <param name="Share_Type"></param>
        /// <param name="Sharer_Target_Number"></param>
        /// <param name="share_constraint"></param>
        /// <returns></returns>
        public static ServeRespone Create_Share_Run(string Share_Title,List<string>Resource_List, string Share_Type, 
            List<string>Sharer_Target_Number, share_constraint share_constraint)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_title", Share_Title);
            // The resource IDs and the target user or group numbers each go as a JSON array, and
            // the constraint as a JSON object. A null list serializes as the text null.
            paramsList.Add("resource_list", JsonConvert.SerializeObject(Resource_List));
            paramsList.Add("share_type", Share_Type);
            paramsList.Add("sharer_target_number", JsonConvert.SerializeObject(Sharer_Target_Number));
            paramsList.Add("share_constraint", JsonConvert.SerializeObject(share_constraint));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/create", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 编辑我创建的分享
        /// </summary>
        /// <returns></returns>
        public static ServeRespone Edit_Share_Run(string Share_Number, List<string> Sharer_Target_Number, share_constraint share_constraint)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_number", Share_Number);
            // Only targets and constraint can be changed here. Title and resources are not sent,
            // and the share is found by its number.
            paramsList.Add("sharer_target_number", JsonConvert.SerializeObject(Sharer_Target_Number));
            paramsList.Add("share_constraint", JsonConvert.SerializeObject(share_constraint));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/edit", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取指定分享中文件下载地址
        /// </summary>
        /// <param name="L_SFI"></param>
        /// <param name="SMr"></param>
        /// <returns></returns>
        public static ServeRespone GetShareDown(List<File_Info_Model> L_SFI, ShareModel SMr)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string>paramsList = new Dictionary<string, string>();
            // The download request carries the share's constraint and number along with a JSON
            // array of resource IDs, so received shares with conditions can be downloaded.
            paramsList.Add("share_constraint", JsonConvert.SerializeObject(SMr.share_constraint));
            paramsList.Add("share_number", SMr.Share_Number);
            List<string> ListStr = new List<string>();
            foreach (File_Info_Model FIM in L_SFI)
            {
                ListStr.Add(FIM.File_ID);
            }
            paramsList.Add("share_resources_list", JsonConvert.SerializeObject(ListStr));
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/download", paramsHttpHead, paramsList);

        }
        /// <summary>
        /// 获取分享某个文件的信息
        /// </summary>
        /// <param name="share_number"></param>
        /// <param name="share_resource_number"></param>
        /// <returns></returns>
        public static ServeRespone GetShareResourceInfo(string share_number, string share_resource_number)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_resource_number", share_resource_number);
            // The share number is part of the path and the resource number is a query parameter.
            // The raw response is returned.
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "share/resource/info/" + share_number, paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 获取云盘中某个文件的信息
        /// </summary>
        /// <param name="number"></param>
        /// <param name="type"></param>
        /// <param name="is_path"></param>
        /// <returns></returns>
        public static ServeRespone GetResourceInfo(string number,string type, bool is_path)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("type", type);
            // bool.ToString gives "True"/"False", so it is lowercased to "true"/"false" for the
            // query.
            paramsList.Add("is_path", is_path.ToString().ToLower());
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "fileOrFolder/info/" + number, paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 视频转码
        /// </summary>
        /// <param name="file_number"></param>
        /// <returns></returns>
        public static ServeRespone VideoTranstate(string file_number)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("file_number", file_number);
            // Asks the server to transcode the given file. The transcode state then appears in
            // Transcode_Status of later listings of 3gp, avi and mov files.
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "file/transtate", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 分享视频转码
        /// </summary>
        /// <param name="share_number"></param>
        /// <param name="share_constraint"></param>
        /// <param name="share_resource_number"></param>
        /// <returns></returns>
        public static ServeRespone ShareVideoTranstate(string share_number, share_constraint share_constraint, string share_resource_number)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("share_number", share_number);
            paramsList.Add("share_constraint", JsonConvert.SerializeObject(share_constraint));
            paramsList.Add("share_resource_number", share_resource_number);
            // Transcoding inside a share needs the share number, its constraint as JSON and the
            // resource number.
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/resource/tran", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 查询用户流量信息
        /// </summary>
        /// <returns></returns>
        public static ServeRespone GerUserDetails()
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // Fetches the user's usage details from userinfo. Login leaves used and total space at
            // zero, and they are not filled here.
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "userinfo", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 服务网站-网络信息
        /// </summary>
        /// <returns></returns>
        public static ServeRespone ServiceDetails()
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // Fetches the service's network information from the info path, using only the auth
            // header.
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "info", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 上传日志
        /// </summary>
        /// <returns></returns>
        public static ServeRespone UpLoadLog(string Storage,string File_Name,string Length,string fingerprint)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            // Asks for an upload target for a log file with the same fields as GetUpLoadUrl. The
            // file name is passed unencoded and the storage name comes from the caller.
            paramsList.Add("storage", Storage);
            paramsList.Add("file_name", File_Name);
            paramsList.Add("byte", Length);
            paramsList.Add("fingerprint", fingerprint);
            return MainWindow.ServeHttp.Get_Serve(Properties.Resources.Url1 + "logfile", paramsHttpHead, paramsList);
        }

        /// <summary>
        /// 日志上传已完成
        /// </summary>
        /// <param name="upload_token"></param>
        /// <returns></returns>
        public static ServeRespone LogOver(string upload_token)
        {
            Dictionary<string, string> paramsHttpHead = new Dictionary<string, string>();
            paramsHttpHead.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> paramsList = new Dictionary<string, string>();
            paramsList.Add("upload_token", upload_token);
            // Marks a log upload as finished with the token returned for it, through Post_Serve.
            return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "logfile/complete", paramsHttpHead, paramsList);
        }
    }
}
