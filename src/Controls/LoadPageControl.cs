/*
 * Runs the client's file transfers. Local files or cloud file entries become Load_File_Model
 * tasks, which are shown in the upload, download and finished lists and recorded in a Progress
 * table and a per-chunk Progress_Chunks table. Downloads stream an HTTP response into a ".REC"
 * file, resume it with a Range request and rename it when the length matches. Uploads hash the
 * file in chunks, ask the server for per-chunk targets, and send each chunk by multipart POST or
 * PUT depending on MainWindow.User.Storage; on resume they compare local chunk hashes with the
 * parts the server reports. A task's State string is polled by a one-second display timer and by
 * the transfer loops, so a pause, cancel or wait value set elsewhere stops the work, and each run
 * method decrements the task's IsRunNow counter on every exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using valrarex.Models;
using valrarex.Serves;
using System.Windows.Controls;
using System.Data;
using System.Runtime.InteropServices;
using System.Timers;
using valrarex.MyException;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace valrarex.Controls
{
  /// <summary>
  /// All members are static and per-task state lives on the Load_File_Model passed in. The State
  /// values used here are "等待" (wait), "执行中" (running), "暂停" (pause), "取消" (cancel), "完成" (done),
  /// "传输错误" and "网络异常". The transfer loops treat the first three as a request to stop, and ExState
  /// carries the message shown for an error.
  /// </summary>
  public class LoadPageControl
  {
    /// <summary>
    /// 网络链接默认为非链接模式
    /// </summary>
    private const int INTERNET_CONNECTION_MODEM = 1;

    /// <summary>
    /// 网络链接为局域网链接
    /// </summary>
    private const int INTERNET_CONNECTION_LAN = 2;

    /// <summary>
    /// 用于判断网络是否已连接
    /// </summary>
    /// <param name="dwFlag">一个表示网络状态的int数据</param>
    /// <param name="dwReserved">为延伸数据输入，若由意义请自行定义标准</param>
    /// <returns></returns>
    [DllImport("winInet.dll")]
    private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);


    /// <summary>
    /// 错误信息
    /// Synchronized, since transfer threads and hashing workers enqueue while WriteErrorLog dequeues.
    /// </summary>
    public static Queue StrQue = Queue.Synchronized(new Queue());
    /// <summary>
    /// 分片存储进度库
    /// </summary>
    /// <param name="LPC"></param>
    /// <param name="Progress_Type"></param>
    /// <returns></returns>
    public static bool ChunkDB(List<Progress_Chunk> LPC, string Progress_Type)
    {
      // A null list writes nothing. Otherwise one INSERT per chunk is built and all of them go in
      // one batch on a newly opened connection. The statement has no column list, so the value
      // order (Progress_ID, file name, URL, JSON of Details, ChunkHash, progress type, user
      // number) must match the column order of Progress_Chunks.
      if (LPC != null)
      {
        ServeDataBase SDB = new ServeDataBase();
        SDB.Open();
        List<string> sqls = new List<string>();
        foreach (Progress_Chunk PC in LPC)
        {
          string File_Name = PC.File_name.Replace("\'", "\'\'");
          string Url = PC.Url.Replace("\'", "\'\'");
          // Details is stored as its JSON text, so the formData and header entries collected by
          // GetUpLoadUrl survive in one column.
          sqls.Add("INSERT INTO Progress_Chunks  VALUES ('" + SqlValue(PC.Progress_ID) + "','" + File_Name + "','" + Url + "','" + SqlValue(Newtonsoft.Json.JsonConvert.SerializeObject(PC.Details)) + "','" + SqlValue(PC.ChunkHash) + "','" + SqlValue(Progress_Type) + "','" + SqlValue(MainWindow.User.User_Number) + "')");
        }
        SDB.batchSql(sqls);
        SDB.Close();
      }
      return false;
    }
    /// <summary>
    /// 获取上传文件列表
    /// </summary>
    /// <param name="Files"></param>
    public static void Get_Up_Load_List(List<string> Files, string Up_Folder_ID, string Disk_Type)
    {
      // Each path becomes one upload task with a new Progress_ID (a GUID as 32 hex digits, format
      // "N"), zero progress, and the target folder and Disk_Type passed in. The size is read from
      // disk at this moment and is later checked against the file by the upload code.
      foreach (string path in Files)
      {
        FileInfo FI = new FileInfo(path);
        // The extension is the text after the last dot, so "archive.tar.gz" gives "gz", and a name
        // with no dot passes the whole name. The size text is "0 KB/" plus the total: a file under
        // 1024 bytes shows 1KB, above 1,073,741,824 bytes it is in GB, above 1,048,576 bytes in
        // MB, and otherwise in whole KB. For example, 3,670,016 bytes gives "0 KB/3.5MB".
        Load_File_Model LFM = new Load_File_Model()
        {
          Progress_ID = Guid.NewGuid().ToString("N"),
          File_ID = null,
          Father_ID = Up_Folder_ID,
          File_Name = FI.Name,
          File_Type = ServeCloud.Get_Type("file", FI.Name.Split('.')[FI.Name.Split('.').Length - 1]),
          DisplayIco = ServeCloud.Get_Image("file", FI.Name.Split('.')[FI.Name.Split('.').Length - 1]),
          File_Size = FI.Length,
          File_Size_Display = FI.Length > 0 && FI.Length < 1024 ? "0 KB/1KB" : "0 KB/" + (FI.Length > 1073741824 ? Math.Round((Decimal)FI.Length / 1073741824, 2) + "GB" : FI.Length > 1048576 ? Math.Round((Decimal)FI.Length / 1048576, 2) + "MB" : Math.Round((Decimal)FI.Length / 1024) + "KB"),
          File_Size_Now = 0,
          Local_Address = FI.FullName,
          File_Url = null,
          Disk_Type = Disk_Type,
          Progress_Type = "Up_Load",
        };
        try
        {
          // Zero-byte files are skipped without a message, so they never reach Up_Load_Run's check
          // for 0-byte files.
          if (LFM.File_Size != 0)
          {
            LoadListAdd(LFM, true);
          }
        }
        catch (Exception)
        {
          // A failure while adding one file ends the whole loop, so the files after it in the list
          // are not queued.
          break;
        }
      }
    }
    /// <summary>
    /// 添加进度列表
    /// </summary>
    /// <param name="LFM"></param>
    public static void LoadListAdd(Load_File_Model LFM, Boolean DbSet)
    {
      // Each UI change goes through Dispatcher.Invoke, which runs it on the UI thread and blocks
      // until it is done, so this method can be called from worker threads. A Progress_Type other
      // than the three below changes nothing.
      switch (LFM.Progress_Type)
      {
        case "Up_Load":
          App.Current.Dispatcher.Invoke(new Action(() => View.LoadPage.UpLoadList.Add(LFM)));
          // With DbSet false no row is written and the pause-all button reads "全部开始". With DbSet
          // true the button reads "全部暂停" and a new Progress row is inserted for the task.
          if (!DbSet)
          {
            App.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.UpLoad_Pause.Content = "全部开始"));
          }
          else
          {
            App.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.UpLoad_Pause.Content = "全部暂停"));
          }
          // The view model's count is read after the Add on the UI thread, so it already includes
          // this task.
          App.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.LPVM.UpLoadCount = View.LoadPage.UpLoadList.Count));
          if (DbSet)
          {
            LoadDataBase("添加", new List<Load_File_Model>() { LFM });
          }
          break;
        case "Down_Load":
          App.Current.Dispatcher.Invoke(new Action(() => View.LoadPage.DownLoadList.Add(LFM)));
          if (!DbSet)
          {
            App.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.DownLoad_Pause.Content = "全部开始"));
          }
          else
          {
            App.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.DownLoad_Pause.Content = "全部暂停"));
          }
          App.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.LPVM.DownLoadCount = View.LoadPage.DownLoadList.Count));
          if (DbSet)
          {
            LoadDataBase("添加", new List<Load_File_Model>() { LFM });
          }
          break;
        case "Over_Load":
          // Finished tasks go to the top of the list, so the newest is shown first. Their row is
          // updated by Progress_ID rather than inserted.
          App.Current.Dispatcher.Invoke(new Action(() => View.LoadPage.OverLoadLoadList.Insert(0, LFM)));
          App.Current.Dispatcher.Invoke(new Action(() => MainWindow.LP.LPVM.OverLoadCount = View.LoadPage.OverLoadLoadList.Count));
          if (DbSet)
          {
            LoadDataBase("修改", new List<Load_File_Model>() { LFM });
          }
          break;
        default:
          break;
      }
    }
    /// <summary>
    /// 开始下载
    /// </summary>
    /// <param name="LFM"></param>
    public static void Down_Load_Run(Load_File_Model LFM)
    {
      // Forwards to Down_L_Run on the same thread, so it returns only when the download ends,
      // stops or fails.
      Down_L_Run(LFM);
    }
    /// <summary>
    /// 下载文件
    /// </summary>
    public static void Down_L_Run(Load_File_Model LFM)
    {
      // State becomes 执行中 before the timer starts, so the first tick finds a running task. The
      // download itself runs on the calling thread.
      LFM.State = "执行中";        //等待，执行中, 完成, 传输错误, 网络错误, 暂停
      // Once per second the handler stops the timer and then restarts it unless State is one of
      // the six listed values, in which case it disposes the timer. Because the timer is stopped
      // first, a slow tick cannot overlap the next one.
      System.Timers.Timer Timer = new System.Timers.Timer(1000);
      Timer.Elapsed += (object o, ElapsedEventArgs e) =>
      {
        Timer.Stop();
        if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待" || LFM.State == "传输错误" || LFM.State == "完成" || LFM.State == "网络异常")
        {
          Timer.Close();
          Timer.Dispose();
        }
        else
        {
          if (LFM.State == "执行中")
          {
            // The speed is the number of bytes FileDownLoad wrote since the last tick. For
            // example, if File_Size_Load is 6,291,456 and File_Size_Now was 5,242,880, speed is
            // 1,048,576 and File_Size_Now moves up to 6,291,456.
            LFM.speed = (Int64)(LFM.File_Size_Load - LFM.File_Size_Now);
            LFM.File_Size_Now = LFM.File_Size_Load;
            long size = Decimal.ToInt64(LFM.File_Size - LFM.File_Size_Now);
            long Speed = LFM.speed > 10000 ? LFM.speed + new Random().Next(-9000, 9000) : LFM.speed;
            if (LFM.speed > 0)
            {
              // Whole seconds left, split into zero-padded hours, minutes and seconds. For
              // example, 10,485,760 bytes left at 1,048,576 B/s is 10 s, giving "00:00:10". Hours
              // are not limited to two digits.
              long secondsLeft = size / LFM.speed;
              string H = secondsLeft / 3600 > 9 ? (secondsLeft / 3600).ToString() : "0" + (secondsLeft / 3600).ToString();
              string M = secondsLeft % 3600 / 60 > 9 ? (secondsLeft % 3600 / 60).ToString() : "0" + (secondsLeft % 3600 / 60).ToString();
              string S = secondsLeft % 3600 % 60 > 9 ? (secondsLeft % 3600 % 60).ToString() : "0" + (secondsLeft % 3600 % 60).ToString();
              LFM.Load_Time = H + ":" + M + ":" + S;
              Random R = new Random();
              LFM.Display_State = (Speed > 1048576 ? Math.Round((Decimal)Speed / 1048576, 2) - 0.5m + R.Next(0, 1) + " MB/S" : Math.Round((Decimal)Speed / 1024, 0) - 0.5m + R.Next(0, 1) + " KB/S");
            }
            else
            {
              LFM.Display_State = "0 KB/S";
            }
            string doneText = LFM.File_Size_Now > 1073741824 ? Math.Round(LFM.File_Size_Now / 1073741824, 2) + "GB" : LFM.File_Size_Now > 1048576 ? Math.Round(LFM.File_Size_Now / 1048576, 2) + "MB" : Math.Round(LFM.File_Size_Now / 1024) + "KB";
            // Only the part before the last '/' is replaced, so the total written when the task
            // was created stays as it was.
            LFM.File_Size_Display = doneText + "/" + LFM.File_Size_Display.Split('/')[LFM.File_Size_Display.Split('/').Length - 1];
          }
          Timer.Start();
        }
      };
      Timer.Start();

      DateTime DT1 = DateTime.Now;

      try
      {
        // resume is set and saved before data flows, so a restarted or retried task keeps its
        // local path and continues the partial file. The URL is fetched while the task has none.
        LFM.resume = true;
        if (string.IsNullOrEmpty(LFM.File_Url))
        {
          //获取上载信息
          GetDownLoadUrl(LFM);
        }
        LoadDataBase("修改", new List<Load_File_Model>() { LFM });
        FileDownLoad(LFM);
      }
      catch (LoadException LE)
      {
        // The error message decides the State: "网络链接出错" (raised when Ping fails during the read
        // loop) marks a network problem, and "文件下载出错" (a length mismatch at the end) pauses the
        // task so it can be resumed.
        if (LE.Message == "网络链接出错")
        {
          LFM.State = "网络异常";
        }
        else if (LE.Message == "文件下载出错")
        {
          LFM.State = "暂停";
        }
        else
        {
          // All other messages, including the expired-URL text "下载地址已失效，请重试", become 传输错误. Because
          // ExState keeps the message, FileDownLoad sees it on the next run and fetches a new URL
          // before reconnecting.
          LFM.State = "传输错误";
        }
        LFM.ExState = LE.Message;
        System.Threading.Interlocked.Decrement(ref LFM.IsRunNow);
        return;
      }
      catch (InvalidException IE)
      {
        // Raised by the read loop when State is pause, cancel or wait. State stays as whoever
        // stopped the task set it, and only the counter is released.
        System.Threading.Interlocked.Decrement(ref LFM.IsRunNow);
        return;
      }
      catch (Exception e)
      {
        // Any other failure, such as the URL request or an invalid URL, is reported as a network
        // error and its details are queued for the log.
        LFM.State = "网络异常";
        LFM.ExState = "网络链接出错";
        ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
        System.Threading.Interlocked.Decrement(ref LFM.IsRunNow);
        return;
      }
      try
      {
        // Removes the four-character ".REC" suffix that SetLocalPath added, e.g. "D:\dl\a.zip.REC"
        // becomes "D:\dl\a.zip". If the move throws, the task ends as 传输错误 and the partial name is
        // kept.
        System.IO.File.Move(LFM.Local_Address, LFM.Local_Address.Remove(LFM.Local_Address.Length - 4));
      }
      catch (Exception e)
      {
        LFM.State = "传输错误";
        LFM.ExState = "下载文件后缀名变更失败";
        ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
        System.Threading.Interlocked.Decrement(ref LFM.IsRunNow);
        return;
      }
      //最终数据显示
      LFM.File_Size_Now = LFM.File_Size;
      LFM.State = "完成";
      // Local_Address is updated only after the move succeeds, so it always names the file that
      // exists on disk.
      LFM.Local_Address = LFM.Local_Address.Remove(LFM.Local_Address.Length - 4);
      LFM.OverTime = DateTime.Now.ToString();
      DateTime DT2 = DateTime.Now;
      Double elapsedMs = (DT2 - DT1).TotalMilliseconds;
      // Average speed over this run, timed from before the URL fetch. For example, 104,857,600
      // bytes in 20,000 ms gives 5,242,880 B/s, which shows as about 5 MB/S; values at or below
      // 1,048,576 B/s are shown in KB/S.
      Double Speed = LFM.File_Size / elapsedMs * 1000;
      LFM.Load_Speed = Speed > 1024 * 1024 ? Math.Round((Decimal)Speed / 1048576, 2) + " MB/S" : Math.Round((Decimal)Speed / 1024, 2) + " KB/S";
      //使加入的标识递减
      System.Threading.Interlocked.Decrement(ref LFM.IsRunNow);
    }
    /// <summary>
    /// 获取下载Url
    /// </summary>
    /// <param name="LFM"></param>
    public static void GetDownLoadUrl(Load_File_Model LFM)
    {
      ServeRespone sr = null;
      // An empty Disk_Type means the file belongs to the user. Otherwise Disk_Type holds the
      // ShareModel JSON written by Get_Down_Load_List, and the share endpoint is called with that
      // share's number and constraint.
      if (LFM.Disk_Type == null || LFM.Disk_Type == "")
      {
        sr = Get_Down_Load_Url(LFM);
      }
      else
      {
        ShareModel Share = Newtonsoft.Json.JsonConvert.DeserializeObject<ShareModel>(LFM.Disk_Type);
        sr = Get_Share_Down_Load_Url(Share.Share_Number, Share.share_constraint, new List<string>() { LFM.File_ID });
      }
      // Any status other than "200" becomes a LoadException carrying the server's message, which
      // Down_L_Run turns into a State.
      if (sr.Status_Code != "200")
      {
        throw new LoadException(sr.Message);
      }
      else
      {
        // Entity is read as a dictionary keyed by File_ID whose value is the URL. If the key is
        // missing the indexer throws KeyNotFoundException, which Down_L_Run reports as a network
        // error.
        LFM.File_Url = ((Dictionary<string, object>)sr.Entity)[LFM.File_ID].ToString();
      }
    }
    /// <summary>
    /// 安全路径设定
    /// </summary>
    /// <param name="LFM"></param>
    public static void SetLocalPath(Load_File_Model LFM)
    {
      // The extension is the text after the last dot of File_Name, and that many characters plus
      // the dot are cut from the end of Local_Address to get the stem. Local_Address is therefore
      // expected to end in the same extension as File_Name. For example, "report.pdf" with
      // "D:\dl\report.pdf" gives the stem "D:\dl\report" and the extension "pdf".
      string[] FileArray = LFM.File_Name.Split('.');
      string stem = "";
      string extension = "";
      if (FileArray.Length > 1)
      {
        stem = LFM.Local_Address.Remove(LFM.Local_Address.Length - FileArray[FileArray.Length - 1].Length - 1);
        extension = FileArray[FileArray.Length - 1];
      }
      else
      {
        stem = LFM.Local_Address;
      }
      string path = stem + "." + extension;
      int VersionNumber = 1;
      // A counter is inserted while either the finished name or its ".REC" partial exists, so a
      // new download never takes over another task's file. For example, if "report.pdf" exists the
      // name becomes "report(1).pdf", then "report(2).pdf".
      while (System.IO.File.Exists(path) || System.IO.File.Exists(path + ".REC"))
      {
        path = stem + "(" + VersionNumber + ")." + extension;
        VersionNumber++;
      }

      // The stored path is the partial name. Down_L_Run strips these four characters once the
      // length matches.
      LFM.Local_Address = path + ".REC";
    }
    /// <summary>
    /// 文件下载
    /// </summary>
    /// <param name="LFM"></param>
    public static void FileDownLoad(Load_File_Model LFM)
    {
      // Writes the HTTP response onto the end of Local_Address. Each failure path closes the file
      // before throwing, and Down_L_Run maps the exception onto State.
      FileStream fs = null;
      try
      {
        // OpenWrite opens an existing file without truncating it, or creates it, so bytes from an
        // earlier run stay and the seek below moves past them.
        fs = System.IO.File.OpenWrite(LFM.Local_Address);
      }
      catch (Exception e)
      {
        if (fs != null)
        {
          fs.Close();
        }
        ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
        throw new LoadException(e.Message);
      }
      //重设下载位置
      fs.Seek(fs.Length, SeekOrigin.Current);
      //错误重试 重新获取下载的Url
      if (LFM.ExState == "下载地址已失效，请重试")
      {
        try
        {
          GetDownLoadUrl(LFM);
        }
        catch (Exception)
        {
          fs.Close();
          throw;
        }
      }
      // ExState is cleared after the retry check, so an error later in this run writes its own
      // message.
      LFM.ExState = null;
      //创建下载域
      HttpWebRequest request = null;
      try
      {
        request = System.Net.WebRequest.CreateHttp(LFM.File_Url);
      }
      catch (Exception e)
      {
        fs.Close();
        ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
        throw e;
      }
      request.Method = "Get";
      //重设下载声域
      if (LFM.File_Size != 0)
      {
        try
        {
          // Asks only for the tail the file lacks. For example, with 5,242,880 bytes on disk the
          // request carries Range "bytes=5242880-". A new empty file asks from 0.
          request.AddRange(fs.Length);
        }
        catch (Exception e)
        {
          throw e;
        }
      }
      //发送下载命令
      HttpWebResponse Response = null;
      try
      {
        // HttpWebRequest throws WebException for error statuses, which the next catch reads from
        // the response body.
        Response = request.GetResponse() as HttpWebResponse;
      }
      catch (WebException WE)
      {
        fs.Close();
        using (HttpWebResponse Errorresponse = (HttpWebResponse)WE.Response)
        {
          using (Stream Errorstream = Errorresponse.GetResponseStream())
          {
            using (System.IO.StreamReader Errorreader = new StreamReader(Errorstream))
            {
              string Data = Errorreader.ReadToEnd();
              // The error body is searched for the text between <Code> and </Code>. AccessDenied
              // becomes the expired-URL message, which triggers a URL refresh on the next run; any
              // other code becomes the exception message.
              int StartIndex = Data.IndexOf("<Code>");
              int EndIndex = Data.IndexOf("</Code>");
              string ErrorCode = Data.Substring(StartIndex + "<Code>".Length, EndIndex - StartIndex - "<Code>".Length);
              if (ErrorCode == "AccessDenied")
              {
                fs.Close();
                throw new LoadException("下载地址已失效，请重试");
              }
              else
              {
                fs.Close();
                throw new LoadException(ErrorCode);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // Failures other than WebException are wrapped in LoadException, so Down_L_Run shows their
        // message as a transfer error.
        fs.Close();
        throw new LoadException(e.Message);
      }
      //获取数据流 写入本地
      try
      {
        using (Stream stream = Response.GetResponseStream())
        {
          // The body is copied 512 bytes at a time, and the connection and State are checked
          // before each buffer is written, so a pause takes effect within one buffer.
          byte[] buffer = new byte[512];
          int size = stream.Read(buffer, 0, buffer.Length);
          while (size > 0)
          {
            // A lost connection surfaces as "网络链接出错", which Down_L_Run maps to 网络异常.
            if (!Ping())
            {
              fs.Close();
              throw new LoadException("网络链接出错");
            }
            if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
            {
              fs.Close();
              // InvalidException marks a deliberate stop. Down_L_Run catches it and returns
              // without touching State.
              throw new InvalidException();
            }
            fs.Write(buffer, 0, size);
            size = stream.Read(buffer, 0, buffer.Length);
            // File_Size_Load is the file length written so far. Down_L_Run's timer compares it
            // with File_Size_Now once per second to get the speed.
            LFM.File_Size_Load = fs.Position;
          }
        }
      }
      catch (Exception)
      {
        // A read or write that fails midway (e.g. the connection drops) closes the file too.
        fs.Close();
        throw;
      }
      //关闭
      if (LFM.File_Size != fs.Length)
      {
        fs.Close();
        // A stream that ended with a total length different from File_Size, e.g. a connection
        // closed early, raises "文件下载出错". Down_L_Run turns that into a pause so the next run
        // resumes from the current length.
        throw new LoadException("文件下载出错");
      }
      fs.Close();
    }

    /// <summary>
    /// 获取下载文件列表
    /// </summary>
    /// <param name="L_FIM"></param>
    public static void Get_Down_Load_List(List<File_Info_Model> L_FIM, ShareModel SM = null)
    {
      // Each cloud entry becomes a download task with a new Progress_ID and its own Local_Address.
      // OverOpen copies the entry's IsDownOpen flag.
      foreach (File_Info_Model FIM in L_FIM)
      {
        Load_File_Model LFM = new Load_File_Model()
        {
          Progress_ID = Guid.NewGuid().ToString("N"),
          File_ID = FIM.File_ID,
          Father_ID = FIM.Father_ID,
          File_Name = FIM.File_Name,
          File_Type = FIM.Type,
          DisplayIco = FIM.DisplayIco,
          File_Size_Display = "0 KB/" + FIM.File_Size_Display,
          File_Size = FIM.File_Size,
          File_Size_Now = 0,
          Local_Address = FIM.Local_Address,
          Progress_Type = "Down_Load",
          OverOpen = FIM.IsDownOpen,
        };
        if (SM != null)
        {
          // The share is stored as JSON in Disk_Type, and GetDownLoadUrl later reads it back to
          // choose the share endpoint.
          LFM.Disk_Type = Newtonsoft.Json.JsonConvert.SerializeObject(SM);
        }
        try
        {
          // DbSet true, so the task is shown and a Progress row is inserted. If this throws, the
          // loop stops and the remaining entries are not queued.
          LoadListAdd(LFM, true);
        }
        catch (Exception)
        {
          break;
        }
      }
    }
    /// <summary>
    /// 获取分片下载Url
    /// </summary>
    /// <param name="L_FIM"></param>
    /// <returns></returns>
    public static ServeRespone Get_Down_Load_Url(List<File_Info_Model> L_FIM)
    {
      // Requests URLs for several files in one call. It POSTs to Url1 + "download" with the
      // session token in the X-auth-token header and files_list as a JSON array of File_IDs, e.g.
      // ["a1","b2"].
      Dictionary<String, String> head = new Dictionary<string, string>();
      head.Add("X-auth-token", MainWindow.User.Token);
      Dictionary<String, String> param = new Dictionary<string, string>();
      List<String> paramslist = new List<string>();
      foreach (File_Info_Model FIM in L_FIM)
      {
        paramslist.Add(FIM.File_ID);
      }
      param.Add("files_list", Newtonsoft.Json.JsonConvert.SerializeObject(paramslist));
      return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "download", head, param);
    }
    /// <summary>
    /// 获取分片下载Url
    /// </summary>
    /// <param name="LFM"></param>
    /// <returns></returns>
    public static ServeRespone Get_Down_Load_Url(Load_File_Model LFM)
    {
      // Same request for one file, sent as a one-element files_list. GetDownLoadUrl reads the
      // answer as a dictionary from File_ID to URL.
      Dictionary<String, String> head = new Dictionary<string, string>();
      head.Add("X-auth-token", MainWindow.User.Token);
      Dictionary<String, String> param = new Dictionary<string, string>();
      List<String> paramslist = new List<string>();
      paramslist.Add(LFM.File_ID);
      param.Add("files_list", Newtonsoft.Json.JsonConvert.SerializeObject(paramslist));
      return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "download", head, param);
    }
    /// <summary>
    /// 获取分享下载链接
    /// </summary>
    /// <param name="Share_Number"></param>
    /// <param name="share_constraint"></param>
    /// <param name="paramslist"></param>
    /// <returns></returns>
    public static ServeRespone Get_Share_Down_Load_Url(string Share_Number, share_constraint share_constraint, List<String> paramslist)
    {
      // Share downloads go to Url1 + "share/download" with the share number, the constraint object
      // as JSON and the resource IDs as a JSON array, still under the user's token.
      Dictionary<String, String> head = new Dictionary<string, string>();
      head.Add("X-auth-token", MainWindow.User.Token);
      Dictionary<String, String> param = new Dictionary<string, string>();
      param.Add("share_number", Share_Number);
      param.Add("share_constraint", Newtonsoft.Json.JsonConvert.SerializeObject(share_constraint));
      param.Add("share_resources_list", Newtonsoft.Json.JsonConvert.SerializeObject(paramslist));
      return MainWindow.ServeHttp.Post_Serve(Properties.Resources.Url1 + "share/download", head, param);
    }
    /// <summary>
    /// SQL文本值转义
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string SqlValue(object value)
    {
      // Builds the text that goes between quotes in a SQL statement. Null becomes an empty string;
      // otherwise ToString is used with each single quote doubled, so "it's" becomes "it''s".
      return value == null ? "" : value.ToString().Replace("\'", "\'\'");
    }
    /// <summary>
    /// 进度库：添加，修改。删除一个任务；传输完成清除分片
    /// </summary>
    public static DataTable LoadDataBase(string DBState, List<Load_File_Model> lfmList)
    {
      // Builds statements for one operation over every task in the list, then runs them in one
      // batch on its own connection. "添加" inserts a full row, "修改" updates by Progress_ID, "删除"
      // removes the task and its chunk rows, "传输完成" removes only chunk rows, and "清空" removes all
      // rows of one type for the current user.
      ServeDataBase db = new ServeDataBase();
      DataTable dt = null;
      List<string> sqls = new List<string>();
      switch (DBState)
      {
        case ("添加"):
          foreach (Load_File_Model LFM in lfmList)
          {
            string FileName = LFM.File_Name.Replace("\'", "\'\'");
            string LocalAddress = LFM.Local_Address.Replace("\'", "\'\'");
            string FileUrl = "";
            if (LFM.File_Url != null)
            {
              FileUrl = LFM.File_Url.Replace("\'", "\'\'");
            }
            // The INSERT has no column list, so these 24 values must stay in the column order of
            // the Progress table. Numbers and booleans are written with ToString, so resume is
            // stored as "True" or "False".
            string Load = "INSERT INTO Progress VALUES('" + SqlValue(LFM.Progress_ID) + "','" + SqlValue(LFM.Progress_Type) + "','" + SqlValue(MainWindow.User.User_Number) + "','" + SqlValue(LFM.DisplayIco) + "','" + SqlValue(LFM.File_Size_Display) + "','" + LFM.File_Size_Now.ToString() + "','" + LFM.File_Size_Load.ToString() + "','" + LFM.resume.ToString() + "','" + SqlValue(LFM.File_ID) + "','" + SqlValue(LFM.State) + "','" + SqlValue(LFM.Father_ID) + "','" + FileName + "','" + SqlValue(LFM.File_Type) + "','" + LFM.File_Size.ToString() + "','" + LocalAddress + "','" + FileUrl + "','" + SqlValue(LFM.Disk_Type) + "','" + LFM.ReadOnly.ToString() + "','" + SqlValue(LFM.UpLoadHash) + "','" + SqlValue(LFM.Upload_token) + "','" + SqlValue(LFM.Display_State) + "','" + SqlValue(LFM.Load_Speed) + "','" + SqlValue(LFM.OverTime) + "','" + SqlValue(LFM.ExState) +  "')";
            sqls.Add(Load);
          }
          break;
        case ("修改"):
          foreach (Load_File_Model LFM in lfmList)
          {
            string FileName = LFM.File_Name.Replace("\'", "\'\'");
            string LocalAddress = LFM.Local_Address.Replace("\'", "\'\'");
            string FileUrl = "";
            if (LFM.File_Url != null)
            {
              FileUrl = LFM.File_Url.Replace("\'", "\'\'");
            }
            // Only fields that change during a transfer are rewritten. The user, icon, File_ID,
            // Father_ID, File_Type, File_Size and ReadOnly keep the values they had when the row
            // was inserted.
            string LoadUpDate = "UPDATE Progress SET Progress_Type = '" + SqlValue(LFM.Progress_Type) + "', File_Size_Display = '" + SqlValue(LFM.File_Size_Display) + "',File_Size_Now = '" + LFM.File_Size_Now.ToString() + "',File_Size_Load = '" + LFM.File_Size_Load.ToString() + "',resume = '" + LFM.resume.ToString() + "',State = '" + SqlValue(LFM.State) + "',File_Name = '" + FileName + "',Local_Address = '" + LocalAddress + "',File_Url = '" + FileUrl + "',Disk_Type = '" + SqlValue(LFM.Disk_Type) + "',UpLoadHash = '" + SqlValue(LFM.UpLoadHash) + "',Upload_token = '" + SqlValue(LFM.Upload_token) + "',Display_State = '" + SqlValue(LFM.Display_State) + "',Load_Speed = '" + SqlValue(LFM.Load_Speed) + "',OverTime = '" + SqlValue(LFM.OverTime) + "',ExState = '" + SqlValue(LFM.ExState) + "' WHERE Progress_ID = '" + SqlValue(LFM.Progress_ID) + "'";
            sqls.Add(LoadUpDate);
          }
          break;
        case ("删除"):
          foreach (Load_File_Model LFM in lfmList)
          {
            // Removing a task also removes its chunk rows, so no Progress_Chunks entry is left
            // without its task.
            string LoadDELETE = "DELETE FROM Progress WHERE Progress_ID = '" + SqlValue(LFM.Progress_ID) + "'";
            string LoadChunkDELETE = "DELETE FROM Progress_Chunks WHERE Progress_ID = '" + SqlValue(LFM.Progress_ID) + "'";
            sqls.Add(LoadDELETE);
            sqls.Add(LoadChunkDELETE);
          }
          break;
        case ("传输完成"):
          foreach (Load_File_Model LFM in lfmList)
          {
            // Only the chunk targets are dropped; the task row stays for the finished list.
            string LoadChunkDELETE = "DELETE FROM Progress_Chunks WHERE Progress_ID = '" + SqlValue(LFM.Progress_ID) + "'";
            sqls.Add(LoadChunkDELETE);
          }
          break;
        case ("清空"):
          // Uses only the first item's Progress_Type together with the current user, so the list
          // must hold at least one item, and all rows of that type are removed, not just the
          // listed tasks.
          sqls.Add("DELETE FROM Progress WHERE Progress_Type = '" + SqlValue(lfmList[0].Progress_Type) + "' AND User = '" + SqlValue(MainWindow.User.User_Number) + "'");
          sqls.Add("DELETE FROM Progress_Chunks WHERE Progress_Type = '" + SqlValue(lfmList[0].Progress_Type) + "' AND User = '" + SqlValue(MainWindow.User.User_Number) + "'");
          break;
        case ("查询"):
          break;
      }
      // For "查询" or any unknown operation no statements are built, but the connection is still
      // opened and an empty batch is sent.
      db.Open();
      db.batchSql(sqls);
      db.Close();
      return dt;
    }

    /// <summary>
    /// 获取文件分片指纹
    /// </summary>
    /// <param name="LFM"></param>
    public static Boolean GetFileFingerprint(Load_File_Model LFM)
    {
      // Fills Progress_Chunk_List and UpLoadHash for a new upload and sets the resume point back
      // to chunk 0. It returns false after setting State and ExState when the file cannot be
      // opened or hashed, and true otherwise.
      LFM.Chunks_List_Number = 0;
      LFM.Display_State = "正在扫描文件";
      FileStream LFileStream = null;
      try
      {
        LFileStream = new FileStream(LFM.Local_Address, FileMode.Open, FileAccess.Read);
      }
      catch (Exception e)
      {
        if (LFileStream != null)
        {
          LFileStream.Close();
          LFileStream.Dispose();
        }
        LFM.State = "传输错误";
        LFM.ExState = "文件被占用或文件路径被修改，请稍后再试";
        ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
        return false;
      }
      LFM.Progress_Chunk_List.Clear();
      // A moss upload that fits in one chunk gets a single chunk named with the real file name,
      // and its hash is the MD5 of the whole file, so UpLoadHash and ChunkHash are the same
      // string.
      if (MainWindow.User.Storage == "moss" && LFM.File_Size <= ClientSystem.Chunk_Size)
      {
        Progress_Chunk PC = new Progress_Chunk();
        PC.Progress_ID = LFM.Progress_ID;
        PC.File_name = LFM.File_Name;
        LFM.Progress_Chunk_List.Add(PC);
        MD5 md5Hasher = new MD5CryptoServiceProvider();
        // The whole file is read into memory at once. This is bounded by the check above:
        // File_Size is at most Chunk_Size here.
        byte[] LByte = new byte[LFM.File_Size];
        LFileStream.Read(LByte, 0, LByte.Length);
        LFileStream.Close();
        LFileStream.Dispose();
        byte[] hashed = md5Hasher.ComputeHash(LByte);
        LFM.UpLoadHash = "";

        //将字节转换为 16 进制的字符串串联起来，
        for (int i = 0; i < hashed.Length; i++)
        {
          // "x2" gives two lower-case hex digits per byte, so the 16-byte MD5 becomes 32
          // characters.
          LFM.UpLoadHash += hashed[i].ToString("x2");
        }
        PC.ChunkHash = LFM.UpLoadHash;
      }
      else
      {
        try
        {
          // A zero-byte file leaves the chunk list empty and UpLoadHash unchanged. Up_Load_Run
          // rejects such files before reaching here.
          if (LFM.File_Size != 0)
          {
            //对文件指纹的计算
            ChunkHashAsy(LFM);
            MD5 Fmd5 = new MD5CryptoServiceProvider();
            StringBuilder SFile = new StringBuilder();
            string FileHash = "";
            foreach (Progress_Chunk PC in LFM.Progress_Chunk_List)
            {
              SFile.Append(PC.ChunkHash);
            }
            if (MainWindow.User.Storage == "moss")
            {
              List<byte> btList = new List<byte>();
              // For moss, the joined hex chunk hashes are turned back into bytes, 16 per chunk.
              // That byte string is hashed and the chunk count is appended, so 3 chunks give 96
              // hex characters, 48 bytes, and "<32 hex>-3".
              for (int i = 0; i < SFile.ToString().Length / 2; i++)
              {
                byte btValue = Convert.ToByte(SFile.ToString().Substring(i * 2, 2), 16);
                btList.Add(btValue);
              }
              byte[] Fbyte = Fmd5.ComputeHash(btList.ToArray());
              SFile = new StringBuilder();
              for (int i = 0; i < Fbyte.Length; i++)
              {
                SFile.Append(Fbyte[i].ToString("x2"));
              }
              FileHash = SFile.ToString() + "-" + LFM.Progress_Chunk_List.Count;
            }
            else
            {
              // For other storage the joined hex text itself is hashed as UTF-8, with no count
              // suffix. BreakPoint repeats both formulas, so they must stay the same in both
              // places.
              byte[] Fbyte = Fmd5.ComputeHash(Encoding.UTF8.GetBytes(SFile.ToString()));
              SFile = new StringBuilder();
              for (int i = 0; i < Fbyte.Length; i++)
              {
                SFile.Append(Fbyte[i].ToString("x2"));
              }
              FileHash = SFile.ToString();
            }
            LFM.UpLoadHash = FileHash;
          }
        }
        catch (InvalidException IE)
        {
          //请求中断
          if (LFileStream != null)
          {
            LFileStream.Close();
            LFileStream.Dispose();
          }
          return false;
        }
        catch (Exception e)
        {
          if (LFileStream != null)
          {
            LFileStream.Close();
            LFileStream.Dispose();
          }
          LFM.State = "传输错误";
          LFM.ExState = "计算文件指纹失败";
          ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
          return false;
        }
        LFileStream.Close();
        LFileStream.Dispose();
      }
      return true;
    }
    /// <summary>
    /// 文件进度继续上传
    /// </summary>
    /// <param name="LFM"></param>
    public static void Continue_Up_Load_Run(Load_File_Model LFM)
    {
      Up_Load_Run(LFM);
    }

    /// <summary>
    /// 上传文件
    /// 分文件上传，继续上传，覆盖上传的实现
    /// </summary>
    /// <param name="LFM"></param>
    public static void Up_Load_Run(Load_File_Model LFM)
    {
      // Only a task in 等待 is started. Any other State goes straight to ReEnd, which still
      // decrements IsRunNow.
      if (LFM.State == "等待")
      {
        LFM.State = "执行中";        //暂停， 等待，执行中, 完成, 传输错误

        #region 上载初始化信息处理
        // Zero-byte files are refused before any hashing or server call.
        if (LFM.File_Size == 0)
        {
          LFM.State = "传输错误";
          LFM.ExState = "0字节文件不允许上传";
          goto ReEnd;
        }
        else
        {
          // A fresh upload hashes the file and then requests chunk targets. GetUpLoadUrl also
          // returns false when the server already has the file (status 201), in which case State
          // is already 完成.
          if (!LFM.resume)
          {
            //获取文件指纹
            try
            {
              if (!GetFileFingerprint(LFM))
              {
                goto ReEnd;
              }
              //获取上传域名 准备数据 分片文件指纹 > 请求上传
              if (!GetUpLoadUrl(LFM))
              {
                goto ReEnd;
              }
            }
            catch (Exception E)
            {
              LFM.State = "传输错误";
              LFM.ExState = "上传云端时报错";
              ErrorDoc(E.GetType() + "  " + E.Message + "  " + E.StackTrace);
              goto ReEnd;
            }
          }
          else
          {
            //继续上传 只有分块上传才需要进行断点续传
            if (LFM.File_Size > ClientSystem.Chunk_Size)
            {
              try
              {
                // BreakPoint checks that the file is unchanged and sets Chunks_List_Number to the
                // first chunk the server lacks. A resumed file that fits in one chunk skips this
                // and keeps its current Chunks_List_Number.
                if (!BreakPoint(LFM))
                {
                  goto ReEnd;
                }
              }
              catch (Exception E)
              {
                LFM.State = "传输错误";
                LFM.ExState = "上传云端时报错";
                ErrorDoc(E.GetType() + "  " + E.Message + "  " + E.StackTrace);
                goto ReEnd;
              }
            }
          }
          // A pause during hashing or the server calls stops here, before resume is set and the
          // record is saved.
          if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
          {
            goto ReEnd;
          }
          //初始化已上传大小
          LFM.resume = true;
          //修改上载信息
          try
          {
            // Progress is derived from whole chunks already sent. For example, resuming at chunk 3
            // with a Chunk_Size of 5,242,880 gives 15,728,640 bytes.
            LFM.File_Size_Load = LFM.Chunks_List_Number * ClientSystem.Chunk_Size;
            LFM.File_Size_Now = LFM.Chunks_List_Number * ClientSystem.Chunk_Size;
            LoadDataBase("修改", new List<Load_File_Model> { LFM });
          }
          catch (Exception e)
          {
            LFM.State = "传输错误";
            LFM.ExState = "修改记录数据失败";
            ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
            goto ReEnd;
          }
        }
        #endregion
        #region 保持文件指纹与磁盘备份信息的一致性
        FileStream fileStream = null;
        try
        {
          //上载模块调用
          fileStream = new FileStream(LFM.Local_Address, FileMode.Open, FileAccess.Read);
        }
        catch (Exception e)
        {
          LFM.State = "传输错误";
          LFM.ExState = "文件被占用或文件路径被修改，请稍后再试";
          ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
          if (fileStream != null)
          {
            fileStream.Close();
            fileStream.Dispose();
          }
          goto ReEnd;
        }
        #endregion

        LFM.Display_State = "准备传输";
        LFM.ExState = null;
        DateTime DT1 = DateTime.Now;
        try
        {
          Decimal oldFileSize = LFM.File_Size_Now;
          DateTime oldTime = DateTime.Now;
          System.Timers.Timer Timer = new System.Timers.Timer(1000);
          // The speed is an average since this run started (oldFileSize and oldTime are fixed).
          // For example, 5,000,000 bytes more after 10,000 ms gives 500 bytes per ms, times 1000,
          // so 500,000 B/s. The timer restarts only while Chunks_List_Number still points at a
          // chunk, so it stops after the last one.
          Timer.Elapsed += (object o, ElapsedEventArgs e) =>
          {
            Timer.Stop();
            if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待" || LFM.State == "传输错误" || LFM.State == "完成" || LFM.State == "网络异常")
            {
              Timer.Close();
              Timer.Dispose();
            }
            else
            {
              if (LFM.State == "执行中")
              {
                if (LFM.Chunks_List_Number <= LFM.Progress_Chunk_List.Count - 1)
                {
                  //异步获取下载速度
                  Int64 speed = (Int64)((Int64)(LFM.File_Size_Now - oldFileSize) / (DateTime.Now - oldTime).TotalMilliseconds) * 1000;
                  long size = Decimal.ToInt64(LFM.File_Size - LFM.File_Size_Now);
                  if (speed == 0)
                  {
                    LFM.Display_State = "0 KB/S";
                  }
                  else
                  {
                    long secondsLeft = size / speed;
                    string H = secondsLeft / 3600 > 9 ? (secondsLeft / 3600).ToString() : "0" + (secondsLeft / 3600).ToString();
                    string M = secondsLeft % 3600 / 60 > 9 ? (secondsLeft % 3600 / 60).ToString() : "0" + (secondsLeft % 3600 / 60).ToString();
                    string S = secondsLeft % 3600 % 60 > 9 ? (secondsLeft % 3600 % 60).ToString() : "0" + (secondsLeft % 3600 % 60).ToString();
                    LFM.Load_Time = H + ":" + M + ":" + S;
                    Random R = new Random();
                    LFM.Display_State = (speed > 1048576 ? Math.Round((Decimal)speed / 1048576, 2) - 0.5m + R.Next(0, 1) + " MB/S" : Math.Round((Decimal)speed / 1024, 0) - 0.5m + R.Next(0, 1) + " KB/S");
                  }
                  string doneText = LFM.File_Size_Now > 1073741824 ? Math.Round(LFM.File_Size_Now / 1073741824, 2) + "GB" : LFM.File_Size_Now > 1048576 ? Math.Round(LFM.File_Size_Now / 1048576, 2) + "MB" : Math.Round(LFM.File_Size_Now / 1024) + "KB";
                  LFM.File_Size_Display = doneText + "/" + LFM.File_Size_Display.Split('/')[LFM.File_Size_Display.Split('/').Length - 1];
                  Timer.Start();
                }
              }
            }
          };
          Timer.Start();
          // Starts reading at the resume point, e.g. chunk 3 begins at 3 × Chunk_Size.
          fileStream.Position = LFM.Chunks_List_Number * ClientSystem.Chunk_Size;
          // Chunks_List_Number advances on the task itself, so after a stop it names the next
          // chunk to send, and the record saved elsewhere can resume from it.
          for (; LFM.Chunks_List_Number < LFM.Progress_Chunk_List.Count; LFM.Chunks_List_Number++)
          {
            if (!Ping())
            {
              LFM.State = "网络异常";       //等待，执行中, 完成, 传输错误, 网络错误
              LFM.ExState = "网络已断开";
              fileStream.Close();
              fileStream.Dispose();
              goto ReEnd;
            }
            if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
            {
              fileStream.Close();
              fileStream.Dispose();
              goto ReEnd;
            }
            Progress_Chunk PC = LFM.Progress_Chunk_List[LFM.Chunks_List_Number];
            byte[] LByte = null;
            //大文件读取
            if (LFM.Chunks_List_Number == LFM.Progress_Chunk_List.Count - 1)
            {
              // The last chunk takes whatever remains after its start, so its length is File_Size
              // minus the index times Chunk_Size. Every other chunk is exactly Chunk_Size.
              LByte = new byte[fileStream.Length - fileStream.Position];
            }
            else
            {
              LByte = new byte[ClientSystem.Chunk_Size];
            }
            //读取
            try
            {
              // The position is set again from the index before each read, so a short or failed
              // read of one chunk does not shift the next one.
              fileStream.Position = LFM.Chunks_List_Number * ClientSystem.Chunk_Size;
              fileStream.Read(LByte, 0, LByte.Length);
            }
            catch (Exception e)
            {
              LFM.State = "传输错误";
              LFM.ExState = "文件被占用或文件路径被修改，请稍后再试";
              ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
              fileStream.Close();
              fileStream.Dispose();
              goto ReEnd;
            }
            // "openstack" sends each chunk as a multipart POST and adds its length only after the
            // whole chunk is sent. Any other storage uses PUT, and Moss_Chunk_Up_Load adds
            // progress per 1 MiB slice.
            switch (MainWindow.User.Storage)
            {
              case ("openstack"):
                OpenStack_Chunk_Up_Load(LByte, PC);
                LFM.File_Size_Now += LByte.Length;
                break;
              default:
                Moss_Chunk_Up_Load(LByte, PC, LFM);
                break;
            }
            LByte = null;
          }
        }
        catch (LoadException LE)
        {
          // "无效化处理" is the stop marker from the moss uploader when State turns to pause, cancel or
          // wait. The task exits without changing State.
          if (LE.Message == "无效化处理")
          {
            if (fileStream != null)
            {
              fileStream.Close();
              fileStream.Dispose();
            }
            goto ReEnd;
          }
          LFM.State = "传输错误";
          LFM.ExState = LE.Message;
          if (fileStream != null)
          {
            fileStream.Close();
            fileStream.Dispose();
          }
          ErrorDoc(LE.GetType() + "  " + LE.Message + "  " + LE.StackTrace);
          goto ReEnd;
        }
        catch (Exception e)
        {
          if (fileStream != null)
          {
            fileStream.Close();
            fileStream.Dispose();
          }
          // An exception raised because the user stopped the task leaves State as the user set it.
          if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
          {
            goto ReEnd;
          }
          if (e.Message.Contains("无效化处理"))
          {
            goto ReEnd;
          }

          // Messages with "500" or "操作超时" are treated as network problems; anything else becomes a
          // cloud upload error. The full details are queued for the log in both cases.
          if (e.Message.Contains("500"))
          {
            LFM.State = "网络异常";
            LFM.ExState = "网络链接出错";
          }
          else if (e.Message.Contains("操作超时"))
          {
            LFM.State = "网络异常";
            LFM.ExState = "网络链接出错";
          }
          else
          {
            LFM.State = "传输错误";
            LFM.ExState = "上传云端时报错";
          }
          ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
          goto ReEnd;
        }
        // All chunks are sent. After a 200 ms wait ServeCloud.UpLoadOver is asked to finish the
        // upload, and only a "200" answer marks the task 完成.
        LFM.File_Size_Load = fileStream.Length;
        Thread.Sleep(200);
        ServeRespone sr = ServeCloud.UpLoadOver(LFM);
        if (sr.Status_Code != "200")
        {
          fileStream.Close();
          fileStream.Dispose();
          LFM.State = "传输错误";
          LFM.ExState = sr.Message;
        }
        else
        {
          LFM.File_Size_Now = LFM.File_Size;
          LFM.State = "完成";
          fileStream.Close();
          fileStream.Dispose();
          DateTime DT2 = DateTime.Now;
          Double elapsedMs = (DT2 - DT1).TotalMilliseconds;
          // Average speed for this run. For example, 52,428,800 bytes in 10,000 ms gives 5,242,880
          // B/s, which shows as about 5 MB/S.
          Double Speed = LFM.File_Size / elapsedMs * 1000;
          LFM.Load_Speed = Speed > 1024 * 1024 ? Math.Round((Decimal)Speed / 1048576, 2) + " MB/S" : Math.Round((Decimal)Speed / 1024, 2) + " KB/S";
          LFM.OverTime = DateTime.Now + "";
        }
      }
      else
      {
        //如果不是等待状态则说明被暂停过了
      }
    // Every path in this method, including the not-waiting case, ends here, so IsRunNow is
    // decremented exactly once per call.
    ReEnd:
      //使加入的标识递减
      System.Threading.Interlocked.Decrement(ref LFM.IsRunNow);
    }

    /// <summary>
    /// OpenStack分片上传
    /// </summary>
    /// <param name="FBytes">分片数据</param>
    /// <param name="PC">分片信息</param>
    /// <returns></returns>
    public static String OpenStack_Chunk_Up_Load(byte[] FBytes, Progress_Chunk PC)
    {
      // Builds a multipart/form-data body by hand: one text field per formData entry in Details,
      // then a file part named "file0", then the chunk bytes and the closing boundary. Entries
      // with request_type "header" are not sent by this method.
      string newLine = "\r\n";

      string Boundary = "---------------------------7d429871607fe";

      string PostData = "";

      //上传OpenStack参数
      foreach (ChunkStruck Details in PC.Details)
      {
        if (Details.request_type == "formData")
        {
          string KeyHead = "--" + Boundary + newLine + "Content-Disposition: form-data; name=\"" + Details.key + "\"" + newLine + newLine + Details.value + newLine;
          PostData += KeyHead;
        }
      }

      //文件类型
      string FileHead = "--" + Boundary + newLine + "Content-Disposition: form-data; name=\"file0\"; filename=\"" + PC.File_name + "\"" + newLine + "Content-Type:application/octet-stream" + newLine + newLine;
      // For OpenStack tasks PC.File_name is the chunk's index text set in ChunkHashAsy, e.g. "0",
      // so each part is sent under its index.
      PostData += FileHead;
      //将字符串转转成二进制
      byte[] FormatDatas = Encoding.UTF8.GetBytes(PostData);
      //表单结束分隔符
      byte[] EndDatas = Encoding.UTF8.GetBytes(newLine + "--" + Boundary + "--" + newLine);
      //创建数组大小
      byte[] upPostData = new byte[FormatDatas.Length + FBytes.Length + EndDatas.Length];
      //将字符串内容填充到表头转化成二进制数组中
      FormatDatas.CopyTo(upPostData, 0);
      //将二进制文件数据填充到二进制数组中
      FBytes.CopyTo(upPostData, FormatDatas.Length);
      // The three pieces are laid end to end. With a header of H bytes and a 5,242,880-byte chunk,
      // the chunk starts at offset H and the closing boundary at H + 5,242,880.
      EndDatas.CopyTo(upPostData, FormatDatas.Length + FBytes.Length);
      // UploadData sends the whole body in one call and throws WebException on an error status.
      // The returned text is the response body.
      WebClient client = new WebClient();

      //指定请求内容类型
      client.Headers.Add("Content-Type", "multipart/form-data; boundary=" + Boundary);
      byte[] responseArray;
      try
      {
        responseArray = client.UploadData(PC.Url, "POST", upPostData);
      }
      catch (Exception E)
      {
        throw E;
      }
      string result = Encoding.UTF8.GetString(responseArray);
      responseArray = null;
      return result;
    }
    /// <summary>
    /// 以穆斯上传
    /// </summary>
    /// <param name="FBytes"></param>
    /// <param name="PC"></param>
    /// <returns></returns>
    public static void Moss_Load(byte[] FBytes, Progress_Chunk PC)
    {
      // Sends one chunk by HTTP PUT to PC.Url with ContentLength set in advance. Unlike
      // Moss_Chunk_Up_Load it has no task, so it neither checks State nor reports progress.
      try
      {
        byte[] data = FBytes;

        string requestUrl = PC.Url;

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
        request.Method = "PUT";
        request.AllowAutoRedirect = false;
        request.ContentLength = data.Length;

        // Assigning ServicePointManager.ServerCertificateValidationCallback replaces the
        // process-wide callback, so it applies to every later HTTPS request in the application,
        // not only this one.
        if (requestUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
        {
          ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
        }

        Stream stream = null;
        try
        {
          if (data != null)
          {
            stream = request.GetRequestStream();
            int offset = 0;
            while (offset < data.Length)
            {
              // The body is written in slices of at most 1 MiB. For example, 2,500,000 bytes go
              // out as 1,048,576, 1,048,576 and 402,848.
              stream.Write(data, offset, data.Length - offset >= 1048576 ? 1048576 : data.Length - offset);
              offset += data.Length - offset >= 1048576 ? 1048576 : data.Length - offset;
            }
            stream.Close();
            stream.Dispose();
          }
          else
          {
            throw new LoadException("文件读取异常");
          }
          using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
          {
            Stream resStream = response.GetResponseStream();
            byte[] result = ReadFully(resStream);
            resStream.Close();
            string resStr = Encoding.UTF8.GetString(result);
            // Success is a response with an empty body; any text returned counts as a failed
            // chunk.
            if (resStr != "")
            {
              throw new LoadException("上传分片失败");
            }
          }
          return;
        }
        catch (LoadException LE)
        {
          throw LE;
        }
        catch (System.IO.IOException E)
        {
          stream.Close();
          stream.Dispose();
          //此操作错误的原因可能是，不能在进行异步读取或写入之后开始进行同步读取或写入，反之亦然
          if (E.Message == "无法将数据写入传输连接: 远程主机强迫关闭了一个现有的连接。。")
          {
            // Only this exact connection-closed message counts as a failed chunk. Any other I/O
            // error becomes an InvalidException with the stop marker "无效化处理".
            throw new LoadException("上传分片失败", E);
          }
          else
          {
            throw new InvalidException("无效化处理", E);
          }
        }
        catch (WebException WE)
        {
          HttpWebResponse Errorresponse = (HttpWebResponse)WE.Response;
          if (Errorresponse != null)
          {
            using (Stream Errorstream = Errorresponse.GetResponseStream())
            {
              using (System.IO.StreamReader Errorreader = new StreamReader(Errorstream))
              {
                string Data = Errorreader.ReadToEnd();
                // The XML error body is searched for the text inside <Code>. Only AccessDenied has
                // its own message, meaning the chunk URL is no longer accepted.
                int StartIndex = Data.IndexOf("<Code>");
                int EndIndex = Data.IndexOf("</Code>");
                string ErrorCode = Data.Substring(StartIndex + "<Code>".Length, EndIndex - StartIndex - "<Code>".Length);
                if (ErrorCode == "AccessDenied")
                {
                  throw new LoadException("上载地址已失效，请重试");
                }
              }
            }
          }
          // This one inner-exception message maps to the stop marker. Every other web failure is
          // reported as a failed chunk.
          if (WE.InnerException?.Message == "在写入所有字节之前不能关闭流。")
          {
            throw new LoadException("无效化处理");
          }
          else
          {
            throw new LoadException("上传分片失败");
          }
        }
        catch (ThreadAbortException E)
        {
          stream.Close();
          stream.Dispose();
          throw new InvalidException("无效化处理", E);
        }
        catch (Exception e)
        {
          stream.Close();
          stream.Dispose();
          throw e;
        }
      }
      catch (Exception e)
      {
        throw e;
      }
    }
    /// <summary>
    /// 以穆斯上传
    /// </summary>
    /// <param name="FBytes"></param>
    /// <param name="PC"></param>
    /// <param name="LFM"></param>
    /// <returns></returns>
    public static void Moss_Chunk_Up_Load(byte[] FBytes, Progress_Chunk PC, Load_File_Model LFM)
    {
      // PUTs one chunk to PC.Url and updates the task while it writes. When LFM is null it behaves
      // like Moss_Load, without stop checks or progress.
      try
      {
        byte[] data = FBytes;

        string requestUrl = PC.Url;

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
        request.Method = "PUT";
        request.AllowAutoRedirect = false;
        request.ContentLength = data.Length;

        if (requestUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
        {
          ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
        }

        Stream stream = null;
        try
        {
          if (data != null)
          {
            stream = request.GetRequestStream();
            int offset = 0;
            while (offset < data.Length)
            {
              if (LFM != null)
              {
                // Checked before each slice, so a pause stops a large chunk within 1 MiB. The
                // stream is closed early and "无效化处理" is raised, which Up_Load_Run treats as a
                // stop.
                if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
                {
                  stream.Close();
                  stream.Dispose();
                  throw new LoadException("无效化处理");
                }
              }
              stream.Write(data, offset, data.Length - offset >= 1048576 ? 1048576 : data.Length - offset);
              if (LFM != null)
              {
                // Progress grows as each slice is written, so the timer in Up_Load_Run shows
                // movement inside one chunk. For example, a 3,000,000-byte chunk adds 1,048,576,
                // 1,048,576 and then 902,848.
                LFM.File_Size_Now += data.Length - offset >= 1048576 ? 1048576 : data.Length - offset;
              }
              offset += data.Length - offset >= 1048576 ? 1048576 : data.Length - offset;
            }
            stream.Close();
            stream.Dispose();
          }
          else
          {
            throw new LoadException("文件读取异常");
          }
          // The response is read only after the whole body has been written. An empty body means
          // the chunk was accepted.
          using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
          {
            Stream resStream = response.GetResponseStream();
            byte[] result = ReadFully(resStream);
            resStream.Close();
            string resStr = Encoding.UTF8.GetString(result);
            if (resStr != "")
            {
              throw new LoadException("上传分片失败");
            }
          }
          return;
        }
        catch (LoadException LE)
        {
          throw LE;
        }
        catch (System.IO.IOException E)
        {
          stream.Close();
          stream.Dispose();
          //此操作错误的原因可能是，不能在进行异步读取或写入之后开始进行同步读取或写入，反之亦然
          // Whatever its message text, an I/O error is a failed chunk unless the user paused or
          // cancelled the task.
          if (LFM == null || !(LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待"))
          {
            throw new LoadException("上传分片失败", E);
          }
          else
          {
            throw new InvalidException("无效化处理", E);
          }
        }
        catch (WebException WE)
        {
          HttpWebResponse Errorresponse = (HttpWebResponse)WE.Response;
          if (Errorresponse != null)
          {
            using (Stream Errorstream = Errorresponse.GetResponseStream())
            {
              using (System.IO.StreamReader Errorreader = new StreamReader(Errorstream))
              {
                string Data = Errorreader.ReadToEnd();
                int StartIndex = Data.IndexOf("<Code>");
                int EndIndex = Data.IndexOf("</Code>");
                string ErrorCode = Data.Substring(StartIndex + "<Code>".Length, EndIndex - StartIndex - "<Code>".Length);
                if (ErrorCode == "AccessDenied")
                {
                  // Up_Load_Run's LoadException catch shows this text as a transfer error, so the
                  // task stops instead of retrying the same URL.
                  throw new LoadException("上传地址已失效，请重试");
                }
              }
            }
          }
          if (WE.InnerException?.Message == "在写入所有字节之前不能关闭流。")
          {
            throw new LoadException("无效化处理");
          }
          else
          {
            throw new LoadException("上传分片失败");
          }
        }
        catch (ThreadAbortException E)
        {
          // An aborted thread becomes the stop marker, so Up_Load_Run leaves State alone.
          stream.Close();
          stream.Dispose();
          throw new InvalidException("无效化处理", E);
        }
        catch (Exception e)
        {
          stream.Close();
          stream.Dispose();
          throw e;
        }
      }
      catch (Exception e)
      {
        throw e;
      }
    }
    /// <summary>
    /// 穆斯上传时使用的证书验证步骤
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="certificate"></param>
    /// <param name="chain"></param>
    /// <param name="errors"></param>
    /// <returns></returns>
    private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
      // Accepts the server certificate only when the SSL policy check found no errors.
      return errors == SslPolicyErrors.None;
    }
    /// <summary>
    /// 读取全部响应数据
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public static byte[] ReadFully(Stream stream)
    {
      // Reads 512 bytes at a time until Read returns 0 and returns everything collected. An empty
      // stream gives an empty array, which the uploaders treat as success.
      byte[] buffer = new byte[512];
      using (MemoryStream ms = new MemoryStream())
      {
        int read = stream.Read(buffer, 0, buffer.Length);
        while (read > 0)
        {
          ms.Write(buffer, 0, read);
          read = stream.Read(buffer, 0, buffer.Length);
        }
        return ms.ToArray();
      }
    }
    /// <summary>
    /// 获取文件上传Url
    /// </summary>
    /// <param name="LFM"></param>
    /// <returns></returns>
    public static Boolean GetUpLoadUrl(Load_File_Model LFM)
    {
      // Returns true only when the server answered "200", every chunk got its target and the chunk
      // rows were saved. On any false return State and ExState say why, except for a stop
      // requested before the call.
      if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
      {
        return false;
      }
      ServeRespone sr = null;
      try
      {
        // An exception from the request is reported as a network error without logging its
        // details.
        sr = ServeCloud.GetUpLoadUrl(LFM);
      }
      catch (Exception e)
      {
        LFM.State = "网络异常";
        LFM.ExState = "网络链接出错";
        return false;
      }
      if (sr.Status_Code == "500")
      {
        LFM.State = "网络异常";
        LFM.ExState = "网络链接出错";
        return false;
      }
      else if (sr.Status_Code == "201")
      {
        //已完成秒传  直接设置完成
        LFM.File_Size_Now = LFM.File_Size;
        LFM.State = "完成";
        LFM.Load_Speed = "秒传";
        LFM.OverTime = DateTime.Now + "";
        // Here false is not a failure: the server already holds a file with this hash, so
        // Up_Load_Run skips the transfer and exits with State 完成.
        return false;
      }
      else
      {
        #region 操作上传列表与数据库
        //记录Chunk
        if (sr.Status_Code == "200")
        {
          // upload_params is a list with one entry per chunk, in chunk order, and each entry is a
          // list of key/value/request_type dictionaries. It must hold at least as many entries as
          // Progress_Chunk_List.
          Dictionary<String, Object> EntityData = sr.Entity as Dictionary<String, Object>;
          LFM.Upload_token = EntityData["upload_token"].ToString();

          for (int chunkIndex = 0; chunkIndex < LFM.Progress_Chunk_List.Count; chunkIndex++)
          {
            ArrayList uploadParams = EntityData["upload_params"] as ArrayList;
            ArrayList Chunk = uploadParams[chunkIndex] as ArrayList;
            foreach (Dictionary<String, Object> Details in Chunk)
            {
              // The entry keyed "url" becomes the chunk's target. formData and header entries are
              // kept in Details, which the multipart uploader sends; the PUT uploaders read only
              // Url.
              if (Details["key"].ToString() == "url")
              {
                LFM.Progress_Chunk_List[chunkIndex].Url = Details["value"].ToString();
              }
              else if (Details["request_type"].ToString() == "formData" || Details["request_type"].ToString() == "header")
              {
                LFM.Progress_Chunk_List[chunkIndex].Details.Add(new ChunkStruck()
                {
                  key = Details["key"].ToString(),
                  request_type = Details["request_type"].ToString(),
                  value = Details["value"].ToString()
                });
              }
            }
          }
          //记录数据库
          try
          {
            // The chunk targets are saved so that a later resume finds them. If saving fails, the
            // upload stops before any data is sent.
            LoadPageControl.ChunkDB(LFM.Progress_Chunk_List, LFM.Progress_Type);
          }
          catch (Exception e)
          {
            LFM.State = "传输错误";
            LFM.ExState = "修改记录数据失败";
            ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
            return false;
          }
        }
        else if (sr.Status_Code == "410")
        {
          //基石URL不存在
          LFM.State = "传输错误";
          // Status 410 means the server does not have the target path.
          LFM.ExState = "请求的路径不存在";
          return false;
        }
        else
        {
          LFM.State = "传输错误";
          LFM.ExState = sr.Message;
          return false;
        }
        #endregion
        //请求上传
        return true;
      }
    }

    /// <summary>
    /// 获取断点续传文件信息
    /// </summary>
    /// <param name="LFM"></param>
    /// <returns></returns>
    public static Boolean BreakPoint(Load_File_Model LFM)
    {
      // Checks that the file still exists and still hashes to the stored UpLoadHash, asks the
      // server which parts it holds, keeps the leading parts whose ETag equals the local chunk
      // hash, and deletes the rest on the server. It returns true with Chunks_List_Number set to
      // the first chunk to send.
      LFM.Display_State = "检查文件完整性";

      if (!System.IO.File.Exists(LFM.Local_Address))
      {
        LFM.State = "传输错误";
        LFM.ExState = "文件不存在";
        return false;
      }
      else
      {
        if (LFM.File_Size != 0)
        {
          FileStream fileStream = null;
          try
          {
            fileStream = new FileStream(LFM.Local_Address, FileMode.Open, FileAccess.Read);
          }
          catch (Exception e)
          {
            if (fileStream != null)
            {
              fileStream.Close();
              fileStream.Dispose();
            }
            LFM.State = "传输错误";
            LFM.ExState = "文件被占用或文件路径被修改，请稍后再试";
            ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
            return false;
          }
          #region 保持文件指纹与磁盘备份信息的一致性
          // A single-chunk moss file is compared by its whole-file MD5, the same value
          // GetFileFingerprint stored.
          if (MainWindow.User.Storage == "moss" && LFM.File_Size <= ClientSystem.Chunk_Size)
          {
            MD5 md5Hasher = new MD5CryptoServiceProvider();
            byte[] LByte = new byte[LFM.File_Size];
            try
            {
              fileStream.Read(LByte, 0, LByte.Length);
            }
            catch (System.Threading.ThreadAbortException E)
            {
              throw new InvalidException("无效化处理", E);
            }
            catch (Exception E)
            {
              throw E;
            }
            byte[] hashed = md5Hasher.ComputeHash(LByte);
            string UploadHash = "";

            //将字节转换为 16 进制的字符串串联起来，
            for (int i = 0; i < hashed.Length; i++)
            {
              UploadHash += hashed[i].ToString("x2");
            }
            if (LFM.UpLoadHash != UploadHash)
            {
              LFM.State = "传输错误";
              LFM.ExState = "传输文件被改变";
              return false;
            }
          }
          else
          {
            try
            {
              //文件指纹确认
              if (!(LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待"))
              {
                MD5 Cmd5 = new MD5CryptoServiceProvider();
                StringBuilder SFile = new StringBuilder();
                List<Progress_Chunk> LPC = new List<Progress_Chunk>();
                // The chunks are hashed again into a separate list, so Progress_Chunk_List keeps
                // the saved URLs and hashes that the part check below compares with.
                ChunkHashAsy(LFM, LPC);
                string FileHash = "";
                foreach (Progress_Chunk PC in LPC)
                {
                  SFile.Append(PC.ChunkHash);
                }
                if (MainWindow.User.Storage == "moss")
                {
                  List<byte> btList = new List<byte>();
                  for (int i = 0; i < SFile.ToString().Length / 2; i++)
                  {
                    byte btValue = Convert.ToByte(SFile.ToString().Substring(i * 2, 2), 16);
                    btList.Add(btValue);
                  }
                  byte[] Fbyte = Cmd5.ComputeHash(btList.ToArray());
                  SFile = new StringBuilder();
                  for (int i = 0; i < Fbyte.Length; i++)
                  {
                    SFile.Append(Fbyte[i].ToString("x2"));
                  }
                  FileHash = SFile.ToString() + "-" + LFM.Progress_Chunk_List.Count;
                }
                else
                {
                  byte[] Fbyte = Cmd5.ComputeHash(Encoding.UTF8.GetBytes(SFile.ToString()));
                  SFile = new StringBuilder();
                  for (int i = 0; i < Fbyte.Length; i++)
                  {
                    SFile.Append(Fbyte[i].ToString("x2"));
                  }
                  FileHash = SFile.ToString();
                }
                fileStream.Close();
                fileStream.Dispose();
                // A different whole-file hash means the file changed since the upload began, so
                // resuming is refused rather than mixing old and new parts.
                if (LFM.UpLoadHash != FileHash)
                {
                  LFM.State = "传输错误";
                  LFM.ExState = "传输文件被改变";
                  return false;
                }
              }
            }
            catch (InvalidException IE)
            {
              if (fileStream != null)
              {
                fileStream.Close();
                fileStream.Dispose();
              }
              return false;
            }
            catch (Exception e)
            {
              if (fileStream != null)
              {
                fileStream.Close();
                fileStream.Dispose();
              }
              LFM.State = "传输错误";
              LFM.ExState = "计算文件指纹失败";
              ErrorDoc(e.GetType() + "  " + e.Message + "  " + e.StackTrace);
              return false;
            }
            finally
            {
              // Also closes the file when a pause or cancel skipped the check above.
              fileStream.Close();
            }
          }
          #endregion
        }
        // Checked after the hashing, which can take long on large files, so a pause made meanwhile
        // stops before any server call.
        if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
        {
          return false;
        }
        //获取断点续传信息
        ServeRespone sr = ServeCloud.GetBreakPointDetails(LFM);
        if (sr.Status_Code == "500")
        {
          LFM.State = "网络异常";       //等待，执行中, 完成, 传输错误, 网络错误
          LFM.ExState = sr.Message;
          return false;
        }
        else if (sr.Status_Code != "200")
        {
          LFM.State = "传输错误";       //等待，执行中, 完成, 传输错误, 网络错误
          LFM.ExState = sr.Message;
          return false;
        }
        //验证本地文件与断点续传文件是否一致
        ArrayList ResultList = sr.Entity as ArrayList;
        List<ChunkHash> cloudParts = new List<ChunkHash>();
        // Each part gives PartNumber, LastModified, ETag and Size. Only ETag is used in the
        // comparison below.
        for (int i = 0; i < ResultList.Count; i++)
        {
          Dictionary<String, Object> part = ResultList[i] as Dictionary<string, object>;
          ChunkHash CH = new ChunkHash();
          CH.PartNumber = part["PartNumber"].ToString();
          CH.LastModified = part["LastModified"].ToString();
          CH.ETag = part["ETag"].ToString();
          CH.Size = Convert.ToInt64(part["Size"]);
          cloudParts.Add(CH);
        }
        int chunkIndex = 0;
        int k = 0;
        // Parts are compared in order up to the first mismatch. For example, with five parts on
        // the server where local chunks 0–2 match and chunk 3 differs, the upload resumes at chunk
        // 3. Progress_Chunk_List must have at least as many entries as the server has parts.
        for (; k < cloudParts.Count; k++)
        {
          //暂停，中止处理
          if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
          {
            return false;
          }
          if (LFM.Progress_Chunk_List[k].ChunkHash != cloudParts[k].ETag)
          {
            break;
          }
        }
        //获取断点分块
        chunkIndex = k;
        //删除云端分块
        List<Dictionary<String, String>> DeleteChunk = new List<Dictionary<string, string>>();
        // Every server part from the first mismatch on is listed for deletion by its zero-based
        // index and the upload token. In the example above that is indexes 3 and 4, which are sent
        // again.
        for (; k < cloudParts.Count; k++)
        {
          Dictionary<String, String> DeleteInfo = new Dictionary<string, string>();
          DeleteInfo.Add("upload_token", LFM.Upload_token);
          DeleteInfo.Add("cloud_file_key_num", k + "");
          DeleteChunk.Add(DeleteInfo);
        }
        if (DeleteChunk.Count > 0)
        {
          ServeRespone Result = ServeCloud.DeleteChunk(DeleteChunk);
          if (Result.Status_Code == "500")
          {
            LFM.State = "网络异常";       //等待，执行中, 完成, 传输错误, 网络错误
            LFM.ExState = Result.Message;
            return false;
          }
          if (Result.Status_Code != "200")
          {
            LFM.State = "传输错误";       //等待，执行中, 完成, 传输错误, 网络错误
            LFM.ExState = Result.Message;
            return false;
          }
        }
        // The resume index is stored only after any deletion succeeds, and Up_Load_Run sets the
        // file position and progress from it.
        LFM.Chunks_List_Number = chunkIndex;
        return true;
      }
    }

    /// <summary>
    /// 检测网络是否连接
    /// </summary>
    /// <returns></returns>
    public static bool Ping()
    {
      // Returns true when WinINet reports a connection through a modem or a LAN. A connection
      // reported only through other flags, such as a proxy, counts as not connected.
      int flags = 0;
      //利用 InternetGetConnectedState方法判断网络状态
      if (!InternetGetConnectedState(ref flags, 0))
      {
        return false;
      }
      else
      {
        if ((flags & INTERNET_CONNECTION_MODEM) != 0)
        {
          return true;
        }
        else if ((flags & INTERNET_CONNECTION_LAN) != 0)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
    }
    /// <summary>
    /// 分片指纹计算
    /// </summary>
    /// <param name="LFM"></param>
    public static void ChunkHashAsy(Load_File_Model LFM)
    {
      // One chunk per full Chunk_Size plus one for any remainder. For example, with a Chunk_Size
      // of 4,194,304, a 10,485,760-byte file gives 3 chunks, the last of 2,097,152 bytes. The
      // index is stored as text in File_name and chunks are appended to Progress_Chunk_List, so
      // callers clear it first.
      for (int i = 0; i < (LFM.File_Size % ClientSystem.Chunk_Size > 0 ? LFM.File_Size / ClientSystem.Chunk_Size + 1 : LFM.File_Size / ClientSystem.Chunk_Size); i++)
      {
        Progress_Chunk PC = new Progress_Chunk();
        PC.Progress_ID = LFM.Progress_ID;
        PC.File_name = i + "";
        LFM.Progress_Chunk_List.Add(PC);
      }
      // At most two chunks are hashed at once. Each worker opens its own read-only stream that
      // allows other readers, so workers do not share a file position.
      Parallel.ForEach(LFM.Progress_Chunk_List, new ParallelOptions { MaxDegreeOfParallelism = 2 }, (chunk, loopState) =>
      {
        if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
        {
          // Stop lets hashes already running finish and skips the rest, so those chunks keep a
          // null ChunkHash.
          loopState.Stop();
        }
        else
        {
          MD5 Cmd5 = new MD5CryptoServiceProvider();
          FileStream chunkStream = new FileStream(LFM.Local_Address, FileMode.Open, FileAccess.Read, FileShare.Read);
          chunkStream.Seek(Convert.ToInt32(chunk.File_name) * ClientSystem.Chunk_Size, SeekOrigin.Begin);
          byte[] Lbyte = null;
          // Any chunk that starts less than Chunk_Size from the end reads only the remaining
          // bytes, which sizes the last chunk correctly.
          if (LFM.File_Size - chunkStream.Position > ClientSystem.Chunk_Size)
          {
            Lbyte = new byte[ClientSystem.Chunk_Size];
          }
          else
          {
            Lbyte = new byte[LFM.File_Size - chunkStream.Position];
          }
          chunkStream.Read(Lbyte, 0, Lbyte.Length);
          chunkStream.Close();
          byte[] hashed = Cmd5.ComputeHash(Lbyte);
          Lbyte = null;
          StringBuilder buffer = new StringBuilder();
          for (int j = 0; j < hashed.Length; j++)
          {
            buffer.Append(hashed[j].ToString("x2"));
          }
          chunk.ChunkHash = buffer.ToString();
        }
      });
    }
    /// <summary>
    /// 分片指纹计算
    /// </summary>
    /// <param name="LFM"></param>
    /// <param name="LPC"></param>
    public static void ChunkHashAsy(Load_File_Model LFM, List<Progress_Chunk> LPC)
    {
      // Same split and hashing as the overload above, but the chunks go into the caller's list, so
      // Progress_Chunk_List is left as it was. BreakPoint relies on this.
      for (int i = 0; i < (LFM.File_Size % ClientSystem.Chunk_Size > 0 ? LFM.File_Size / ClientSystem.Chunk_Size + 1 : LFM.File_Size / ClientSystem.Chunk_Size); i++)
      {
        Progress_Chunk PC = new Progress_Chunk();
        PC.Progress_ID = LFM.Progress_ID;
        PC.File_name = i + "";
        LPC.Add(PC);
      }
      Parallel.ForEach(LPC, new ParallelOptions { MaxDegreeOfParallelism = 2 }, (chunk, loopState) =>
      {
        if (LFM.State == "暂停" || LFM.State == "取消" || LFM.State == "等待")
        {
          loopState.Stop();
        }
        else
        {
          MD5 Cmd5 = new MD5CryptoServiceProvider();
          FileStream chunkStream = new FileStream(LFM.Local_Address, FileMode.Open, FileAccess.Read, FileShare.Read);
          chunkStream.Seek(Convert.ToInt32(chunk.File_name) * ClientSystem.Chunk_Size, SeekOrigin.Begin);
          byte[] Lbyte = null;
          if (LFM.File_Size - chunkStream.Position > ClientSystem.Chunk_Size)
          {
            Lbyte = new byte[ClientSystem.Chunk_Size];
          }
          else
          {
            Lbyte = new byte[LFM.File_Size - chunkStream.Position];
          }
          chunkStream.Read(Lbyte, 0, Lbyte.Length);
          chunkStream.Close();
          byte[] hashed = Cmd5.ComputeHash(Lbyte);
          Lbyte = null;
          StringBuilder buffer = new StringBuilder();
          for (int j = 0; j < hashed.Length; j++)
          {
            buffer.Append(hashed[j].ToString("x2"));
          }
          chunk.ChunkHash = buffer.ToString();
        }
      });
    }

    /// <summary>
    /// 记录错误原因
    /// </summary>
    /// <param name="message"></param>
    public static void ErrorDoc(string message)
    {
      // Errors are only queued here. WriteErrorLog writes them to the log file, one entry per call.
      StrQue.Enqueue(message);
    }
    /// <summary>
    /// 记录功能
    /// </summary>
    public static void WriteErrorLog()
    {
      //创建文件
      if (StrQue.Count > 0)
      {
        // Entries go to a file under the user's roaming application data folder, in "Rec", named
        // by MainWindow.LogName. The file is created if it is missing.
        string logPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\" + MainWindow.LogName;
        if (!File.Exists(logPath))
        {
          File.Create(logPath).Close();
        }
        FileStream LFileStream = null;
        try
        {
          LFileStream = new FileStream(logPath, FileMode.Append, FileAccess.Write);
        }
        catch (Exception)
        {
          // If the log cannot be opened, nothing is dequeued, so the entry waits for the next
          // call.
          return;
        }
        // Each call writes and removes only the oldest queued entry, so clearing several errors
        // takes several calls.
        byte[] LByte = Encoding.UTF8.GetBytes(StrQue.Dequeue().ToString());
        LFileStream.Write(LByte, 0, LByte.Length);
        LFileStream.Close();
        LFileStream.Dispose();
      }
    }
    /// <summary>
    /// One part that the server reports for an upload in progress, built in BreakPoint from the
    /// breakpoint response. Its ETag is compared with the local chunk hash of the same index.
    /// </summary>
    public struct ChunkHash
    {
      public String PartNumber;
      public String LastModified;
      public String ETag;
      public Int64 Size;
    }
  }
}
