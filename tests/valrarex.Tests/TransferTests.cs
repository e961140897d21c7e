/*
 * Exercises the transfer pieces directly: Load_File_Model's state guard and change events, and
 * LoadPageControl's chunk hashing, download naming and two chunk upload paths. It also covers
 * ScanFolder's walk of a local tree. Each test gets its own temp folder, made in the constructor
 * and deleted with its contents in Dispose. The upload tests stand up a loopback server that
 * either records the raw request or drops the connection. That lets them check the exact multipart
 * bytes and the failure mapping.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using valrarex.Controls;
using valrarex.Models;
using valrarex.MyException;
using valrarex.Serves;
using Xunit;

namespace valrarex.Tests
{
    /// <summary>
    /// Upload, download and resume rest on the task's state rules, the chunk split, the local
    /// file names and the folder scan.
    /// </summary>
    public class TransferTests : System.IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps concurrent or leftover runs from sharing a folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "valrarex-tests-" + System.Guid.NewGuid().ToString("N"));

        public TransferTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TaskStateAcceptsOnlyItsListedMoves()
        {
            Load_File_Model task = new Load_File_Model();
            // A new task starts in 等待, and 等待 to 网络异常 is refused.
            task.State = "网络异常";
            Assert.Equal("等待", task.State);
            task.State = "执行中";
            // 等待 to 执行中 is taken, but 执行中 cannot go back to 等待.
            task.State = "等待";
            Assert.Equal("执行中", task.State);
            task.State = "网络异常";
            // 执行中 to 网络异常 is taken; 网络异常 to 暂停 is refused.
            task.State = "暂停";
            Assert.Equal("网络异常", task.State);
            // 网络异常 to 等待 and 等待 to 暂停 are taken, then 暂停 to 执行中 is refused.
            task.State = "等待";
            task.State = "暂停";
            task.State = "执行中";
            Assert.Equal("暂停", task.State);
            // 暂停 to 取消 is taken, and 取消 then refuses 等待.
            task.State = "取消";
            task.State = "等待";
            Assert.Equal("取消", task.State);
            Assert.Equal("取消", task.Display_State);
        }

        [Fact]
        public void ProgressNotifiesWithTheNewValue()
        {
            Load_File_Model task = new Load_File_Model();
            List<string> seen = new List<string>();
            // The handler reads the property back inside the event, which proves the new value is
            // already stored when the event fires.
            task.PropertyChanged += (s, e) => seen.Add(e.PropertyName + "=" + (e.PropertyName == "File_Size_Now" ? task.File_Size_Now + "" : task.Load_Speed));
            task.File_Size_Now = 2048;
            task.Load_Speed = "1MB/s";
            Assert.Equal(new[] { "File_Size_Now=2048", "Load_Speed=1MB/s" }, seen);
        }

        [Fact]
        public void ChunksSplitTheFileAndHashEachPart()
        {
            // Chunk_Size is static and shared, so it is saved here and restored in finally to
            // leave other tests unaffected.
            long saved = ClientSystem.Chunk_Size;
            try
            {
                // With 4-byte chunks the 10-byte file splits into 4+4+2 bytes, giving three chunks
                // named 0, 1 and 2.
                ClientSystem.Chunk_Size = 4;
                string path = Path.Combine(dir, "data.bin");
                File.WriteAllBytes(path, Encoding.ASCII.GetBytes("abcdefghij"));
                Load_File_Model task = new Load_File_Model { Local_Address = path, File_Size = 10, Progress_ID = "p1" };
                // Hashing runs only while the task is 执行中; the paused call below shows the other
                // branch.
                task.State = "执行中";

                LoadPageControl.ChunkHashAsy(task);

                Assert.Equal(new[] { "0", "1", "2" }, task.Progress_Chunk_List.Select(c => c.File_name));
                // Each hash is the MD5 of its own slice, the short last slice included.
                Assert.Equal(new[] { Md5("abcd"), Md5("efgh"), Md5("ij") }, task.Progress_Chunk_List.Select(c => c.ChunkHash));

                task.State = "暂停";
                List<Progress_Chunk> paused = new List<Progress_Chunk>();
                // While paused the three chunks are still listed into the given list, but none is
                // hashed.
                LoadPageControl.ChunkHashAsy(task, paused);
                Assert.Equal(3, paused.Count);
                Assert.All(paused, c => Assert.Null(c.ChunkHash));
            }
            finally
            {
                ClientSystem.Chunk_Size = saved;
            }
        }

        [Fact]
        public void DownloadPathSkipsExistingFilesAndPartials()
        {
            // report.txt exists and report(1).txt.REC is a partial download, so both the plain
            // name and (1) are taken and the result is report(2).txt with .REC appended.
            File.WriteAllText(Path.Combine(dir, "report.txt"), "");
            File.WriteAllText(Path.Combine(dir, "report(1).txt.REC"), "");
            Load_File_Model task = new Load_File_Model { File_Name = "report.txt", Local_Address = Path.Combine(dir, "report.txt") };

            LoadPageControl.SetLocalPath(task);

            Assert.Equal(Path.Combine(dir, "report(2).txt.REC"), task.Local_Address);
        }

        [Fact]
        public void FolderScanListsEachFolderBeforeItsFilesAndTheTreeLevelByLevel()
        {
            string root = Path.Combine(dir, "trip");
            Directory.CreateDirectory(Path.Combine(root, "day1", "raw"));
            Directory.CreateDirectory(Path.Combine(root, "empty"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "12345");
            File.WriteAllText(Path.Combine(root, "day1", "b.jpg"), "1");
            File.WriteAllText(Path.Combine(root, "day1", "raw", "c.txt"), "1");
            List<File_Info_Model> list = new List<File_Info_Model>();

            // list is passed by ref and filled in place, starting with the root folder itself.
            new ScanFolder().Get_All_File_Info_Model(new List<DirectoryInfo> { new DirectoryInfo(root) }, ref list);

            List<string> names = list.Select(f => f.File_Name).ToList();
            Assert.Equal(7, names.Count);
            Assert.Equal("trip", names[0]);
            // The test sorts trip's two subfolders, so their order between themselves is not
            // relied on.
            Assert.Equal(new[] { "day1", "empty" }, names.Skip(1).Take(2).OrderBy(n => n));
            // Each folder adds its subfolders and then its files: trip gives day1, empty and
            // a.txt, day1 gives raw and b.jpg, raw gives c.txt, and empty adds nothing, for seven
            // entries.
            Assert.Equal(new[] { "a.txt", "raw", "b.jpg", "c.txt" }, names.Skip(3));
            File_Info_Model a = list[3];
            Assert.Equal(5, a.File_Size);
            Assert.Equal(".txt", a.File_Ext);
            // For a local scan File_ID holds the full path, and folders such as list[1] get no
            // extension.
            Assert.Equal(Path.Combine(root, "a.txt"), a.File_ID);
            Assert.Null(list[1].File_Ext);
        }

        [Fact]
        public void OpenStackChunkIsSentAsAClosedMultipartForm()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The prefix ends in /upload/ so the chunk URL t/0 beneath it reaches this listener.
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/upload/";
            probe.Stop();
            string body = null;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task server = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.ASCII)) body = r.ReadToEnd();
                    ctx.Response.Close();
                });
                Progress_Chunk chunk = new Progress_Chunk { File_name = "0", Url = prefix + "t/0" };
                // A formData detail becomes its own form field, written before the file part.
                chunk.Details.Add(new ChunkStruck { key = "policy", request_type = "formData", value = "p1" });

                LoadPageControl.OpenStack_Chunk_Up_Load(Encoding.ASCII.GetBytes("abc"), chunk);
                server.Wait(5000);
            }

            // The expected body has the policy field, then the file part named "file" plus the
            // chunk name, then the closing boundary ending in "--".
            string b = "---------------------------7d429871607fe";
            Assert.Equal("--" + b + "\r\nContent-Disposition: form-data; name=\"policy\"\r\n\r\np1\r\n"
                + "--" + b + "\r\nContent-Disposition: form-data; name=\"file0\"; filename=\"0\"\r\nContent-Type:application/octet-stream\r\n\r\nabc"
                + "\r\n--" + b + "--\r\n", body);
        }

        [Fact]
        public void MossChunkCutOffByTheServerIsAFailedChunk()
        {
            // The server reads part of the request, then closes with linger zero, which resets the
            // connection while the client is still sending.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Task drop = Task.Run(() =>
            {
                using (Socket s = server.AcceptSocket())
                {
                    s.Receive(new byte[1024]);
                    s.LingerState = new LingerOption(true, 0);
                }
            });
            Load_File_Model task = new Load_File_Model();
            task.State = "执行中";
            Progress_Chunk chunk = new Progress_Chunk { File_name = "0", Url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/upload/t/0" };

            // The 8 MiB body keeps the upload writing when the reset arrives; the transport error
            // must surface as LoadException with 上传分片失败.
            LoadException e = Assert.Throws<LoadException>(() => LoadPageControl.Moss_Chunk_Up_Load(new byte[8 * 1048576], chunk, task));
            Assert.Equal("上传分片失败", e.Message);
            drop.Wait(5000);
            server.Stop();
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Lower-case hex with two digits per byte, the form the test expects ChunkHash to
                // take.
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
