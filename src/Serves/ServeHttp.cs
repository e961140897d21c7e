/*
 * Sends JSON-over-HTTP calls to the server and turns each reply into a Models.ServeRespone built
 * from the reply body's status_code, message and entity fields. Post writes the arguments as a
 * JSON body, while Get puts them in the query string. Both log any failure through
 * Controls.LoadPageControl.ErrorDoc and return a status of 500 instead of throwing. Post_Serve and
 * Get_Serve add one retry: on a 401 they call TokenRefresh, which updates the shared
 * MainWindow.User tokens, and then resend with the new token.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;

namespace valrarex.Serves
{
    public class ServeHttp
    {
        /// <summary>
        /// Writes the new token into the caller's own headerDic, so the dictionary keeps it after
        /// the call. The retry happens even when the refresh fails, and a second 401 is returned as
        /// is.
        /// </summary>
        public Models.ServeRespone Post_Serve(string path, Dictionary<string, string> headerDic, Dictionary<string, string> argument)
        {
            Models.ServeRespone serveRespone = Post(path, headerDic, argument);
            if (serveRespone.Status_Code == "401")
            {
                TokenRefresh();
                headerDic["X-auth-token"] = MainWindow.User.Token;
                serveRespone = Post(path, headerDic, argument);
            }
            return serveRespone;
        }
        public Models.ServeRespone Post(string path, Dictionary<string, string> headerDic, Dictionary<string, string> argument)
        {
            string strReturn = "";
            try
            {

                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(path);
                // ServicePointManager is process-wide, so this TLS 1.2 setting also governs later
                // requests made through that class.
                if (path.StartsWith("https://"))
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }

                request.Method = "POST";
                request.ContentType = "application/json; charset=UTF-8";
                foreach (KeyValuePair<string, string> item in headerDic)
                {

                    request.Headers.Add(HttpUtility.UrlEncode(item.Key.ToString()), HttpUtility.UrlEncode(item.Value.ToString()));
                }
                string strData = JsonConvert.SerializeObject(argument);
                byte[] bytes = Encoding.GetEncoding("UTF-8").GetBytes(strData);

                // ContentLength counts UTF-8 bytes, not characters; for example, one Chinese
                // character in otherwise ASCII text makes the body two bytes longer than its
                // length in chars.
                request.ContentLength = bytes.Length;

                Stream writer = request.GetRequestStream();
                writer.Write(bytes, 0, bytes.Length);
                writer.Close();

                // A non-success HTTP status makes GetResponse throw a WebException, which ends in
                // the 500 result, so the 401 that Post_Serve checks must come in the body's
                // status_code.
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    strReturn = sr.ReadToEnd();
                }
                response.Close();
                writer.Close();
                request.Abort();

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The limit is set to the reply's own length, so any reply size passes; an empty
                // reply ends in the catch.
                serializer.MaxJsonLength = strReturn.Length;
                Dictionary<string, object> jsonMsg = serializer.Deserialize<Dictionary<string, object>>(strReturn);
                Models.ServeRespone serveRespone = new Models.ServeRespone();


                // A missing status_code, message or entity key, or a JSON null in status_code or
                // message, throws here and turns into the 500 result.
                serveRespone.Status_Code = jsonMsg["status_code"].ToString();
                serveRespone.Message = jsonMsg["message"].ToString();
                // Entity keeps the deserialized value as an object; a JSON object arrives as
                // Dictionary<string, object>, which TokenRefresh relies on.
                serveRespone.Entity = jsonMsg["entity"];





                return serveRespone;
            }catch (Exception e)
            {
                // The log entry starts with whatever body was read, so a reply that failed to
                // parse is recorded next to the exception.
                Controls.LoadPageControl.ErrorDoc(strReturn + e.GetType().ToString() + "  " + e.Message + "  " + e.StackTrace);
                
                Models.ServeRespone serveRespone = new Models.ServeRespone();
                serveRespone.Status_Code = "500";
                serveRespone.Message = "网络链接出错";
                serveRespone.Entity = null;
                return serveRespone;
            }
        }
        public Models.ServeRespone Get_Serve(string path, Dictionary<string, string> headerDic, Dictionary<string, string> argument)
        {
            Models.ServeRespone serveRespone = Get(path, headerDic, argument);
            if (serveRespone.Status_Code == "401")
            {
                TokenRefresh();
                headerDic["X-auth-token"] = MainWindow.User.Token;
                serveRespone = Get(path, headerDic, argument);
            }
            return serveRespone;
        }
        public Models.ServeRespone Get(string path, Dictionary<string, string> headerDic, Dictionary<string, string> argument)
        {
            string strReturn = "";
            try
            {

                string getPath = path + "?" + ServeCloud.Urlencod(argument);
                // Disposed also when the request or the read throws.
                using HttpClient httpClient = new HttpClient();

                foreach (KeyValuePair<string, string> item in headerDic)
                {
                    httpClient.DefaultRequestHeaders.Add(HttpUtility.UrlEncode(item.Key.ToString()), HttpUtility.UrlEncode(item.Value.ToString()));
                }

                using HttpResponseMessage responseMessage = httpClient.GetAsync(new Uri(getPath)).Result;


                // Result blocks the calling thread until the reply is read. Unlike Post,
                // HttpClient does not throw on an error status, so any JSON body is parsed the
                // same way.
                strReturn = responseMessage.Content.ReadAsStringAsync().Result;

                responseMessage.Dispose();
                httpClient.Dispose();

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = strReturn.Length;
                Dictionary<string, object> jsonMsg = serializer.Deserialize<Dictionary<string, object>>(strReturn);
                Models.ServeRespone serveRespone = new Models.ServeRespone();
                serveRespone.Status_Code = jsonMsg["status_code"].ToString();
                serveRespone.Message = jsonMsg["message"].ToString();
                serveRespone.Entity = jsonMsg["entity"];
                return serveRespone;
            }
            catch (Exception e)
            {
                Controls.LoadPageControl.ErrorDoc(strReturn+e.GetType().ToString()+ "  " + e.Message + "  " + e.StackTrace);
                Models.ServeRespone serveRespone = new Models.ServeRespone();
                serveRespone.Status_Code = "500";
                serveRespone.Message = "网络链接出错";
                serveRespone.Entity = null;
                return serveRespone;
            }
        }
        /// <summary>
        /// Calls the plain Post on MainWindow.ServeHttp, not Post_Serve, so a 401 here does not
        /// trigger another refresh. Only a 200 changes MainWindow.User; any other result leaves the
        /// old tokens in place and is just returned.
        /// </summary>
        public static Models.ServeRespone TokenRefresh()
        {
            Dictionary<string, string> headerDic = new Dictionary<string, string>();
            headerDic.Add("X-auth-token", MainWindow.User.Token);
            Dictionary<string, string> argument = new Dictionary<string, string>();
            argument.Add("clientid", Models.ClientSystem.ClientID);
            argument.Add("refresh_token", MainWindow.User.Refresh_Token);
            Models.ServeRespone serveRespone = MainWindow.ServeHttp.Post(Properties.Resources.Url1 + "user/refresh/token", headerDic, argument);
            if (serveRespone.Status_Code == "200")
            {

                // Expects entity to be a JSON object whose msg_encrypt holds encrypted JSON with
                // the new tokens, decrypted with Models.ClientSystem.AESKey.
                var entity = serveRespone.Entity as Dictionary<string, object>;

                string msg = AES_Serve.AesDecrypt(entity["msg_encrypt"].ToString(), Models.ClientSystem.AESKey);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> Msgjson = serializer.Deserialize<Dictionary<string, object>>(msg);
                Models.ClientSystem.SystemTime = Convert.ToDateTime(Msgjson["system_time"]);

                //授权码
                MainWindow.User.Token = Msgjson["x_auth_token"].ToString();
                MainWindow.User.Refresh_Token = Msgjson["refresh_token"].ToString();
                MainWindow.User.Expires = Msgjson["authtoken_expire_time"].ToString();
                MainWindow.User.ExpiresTime = Convert.ToDateTime(Msgjson["authtoken_expire_time"]);
                // The refresh token is treated as valid until 22 hours after the access token's
                // expiry; for example, an expiry of 10:00 gives a refresh expiry of 08:00 the next
                // day.
                MainWindow.User.RefreshExpiresTime = MainWindow.User.ExpiresTime + new TimeSpan(22, 0, 0);
            }

            return serveRespone;
        }
    }
}
