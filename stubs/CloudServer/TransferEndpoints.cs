using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Net.Http.Headers;

/// <summary>An upload in progress: a file for a folder (file/{parent}) or an error log (logfile).
/// Its parts are in DataDir/parts/&lt;token&gt;/&lt;index&gt; until it is completed. Chunk URLs never
/// expire (contract §10.16), so neither does an upload.</summary>
public sealed class Upload
{
    public string Token { get; set; } = "";
    public string Owner { get; set; } = "";
    public bool IsLog { get; set; }
    public string Disk { get; set; } = "cloud";
    public string Parent { get; set; } = "0";
    /// <summary>Full name with extension (for a log, the time text the client sent).</summary>
    public string FileName { get; set; } = "";
    public long Bytes { get; set; }
    public string Fingerprint { get; set; } = "";
    /// <summary>moss or openstack (anything else: the Swift-style fingerprint, contract §5.1).</summary>
    public string Storage { get; set; } = "moss";
    /// <summary>The chunk size when the upload began (a later change of the setting does not break it).</summary>
    public long ChunkSize { get; set; }
    public DateTime Created { get; set; }
    public List<UploadPart> Parts { get; set; } = new();

    [JsonIgnore] public int Count => (int)((Bytes + ChunkSize - 1) / ChunkSize);
    public long SizeOf(int index) => Math.Min(ChunkSize, Bytes - index * ChunkSize);
}

/// <summary>A stored part; Index is 0-based, ETag the lower-case hex MD5 of its bytes.</summary>
public sealed class UploadPart
{
    public int Index { get; set; }
    public string ETag { get; set; } = "";
    public long Size { get; set; }
    public DateTime LastModified { get; set; }
}

/// <summary>An error log received from a client (kept in DataDir/logs/&lt;user&gt;/).</summary>
public sealed class LogRecord
{
    public string Owner { get; set; } = "";
    public string Fingerprint { get; set; } = "";
    public long Bytes { get; set; }
    public string ClientName { get; set; } = "";
    public string Path { get; set; } = "";
    public DateTime Received { get; set; }
}

public sealed class TransferState
{
    public Dictionary<string, Upload> Uploads { get; set; } = new();
    public List<LogRecord> Logs { get; set; } = new();
}

/// <summary>Issue 4, part 2: the endpoints that move bytes (contract §5-§7, §9).
/// Byte URLs are on this server's own address, outside /api, and need no X-auth-token:
/// <c>/upload/{token}/{i}</c> (chunk: moss PUT or openstack multipart POST), <c>/blob/{key}/{name}</c>
/// (the bytes, with Range), <c>/thumb/blob/{key}/{name}</c> (the same, under ImgResizeUrl) and
/// <c>/view/{key}/{name}</c> (the page for documents). The blob key is the capability.</summary>
public static class TransferEndpoints
{
    public static void Map(WebApplication app, RouteGroupBuilder api, RouteGroupBuilder authed)
    {
        authed.MapGet("/file/{parent}", StartUpload);
        authed.MapGet("/file/swift/{token}", ListParts);
        // The client sends these two without its 401 retry, so the upload token alone is enough.
        api.MapPost("/file/swift/batch/delete", DeleteParts);
        api.MapPost("/file/complete", (HttpContext ctx, Store store) => Complete(ctx, store, log: false));
        authed.MapGet("/logfile", StartLog);
        authed.MapPost("/logfile/complete", (HttpContext ctx, Store store) => Complete(ctx, store, log: true));
        authed.MapPost("/download", Download);
        authed.MapGet("/preview/{id}", Preview);
        authed.MapGet("/edit/{id}", Edit);
        authed.MapPost("/file/transtate", Transtate);

        app.MapPut("/upload/{token}/{index:int}", PutPart);
        app.MapPost("/upload/{token}/{index:int}", PostPart);
        app.MapMethods("/blob/{key}/{name}", new[] { "GET", "HEAD" }, Blob);
        // ImgResizeUrl is this server's /thumb: the path after it is a download URL's path. There is
        // no image library here, so the "thumbnail" is the image itself.
        app.MapMethods("/thumb/blob/{key}/{name}", new[] { "GET", "HEAD" }, Blob);
        app.MapGet("/view/{key}/{name}", View);
    }

    const string Gone = "文件或文件夹不存在或已被删除";
    const string NoUpload = "上传任务不存在或已完成";

    static TransferState State(Store s) => s.Part<TransferState>("transfers");

    static string PartsDir(Store s, string token) => Path.Combine(s.DataDir, "parts", token);

    static bool IsKey(string key) => key.Length > 0 && key.All(char.IsAsciiHexDigit);

    static string Disk(string? diskType) => diskType == "backup" ? "backup" : "cloud";

    // ---- URLs (public for the share part) ---------------------------------------------------

    /// <summary>This server's address as the client reached it, e.g. http://localhost:5080.</summary>
    public static string Host(HttpContext ctx) => ctx.Request.Scheme + "://" + ctx.Request.Host;

    /// <summary>The byte URL of a file or version; it stays valid while those bytes are stored.</summary>
    public static string BlobUrl(HttpContext ctx, Item it) =>
        $"{Host(ctx)}/blob/{it.BlobKey}/{Uri.EscapeDataString(it.FullName)}";

    /// <summary>For an id that is gone: a URL that answers 404 with an XML &lt;Code&gt;, because a
    /// missing id in the download answer crashes the client (contract §10.25).</summary>
    public static string GoneUrl(HttpContext ctx, string id) => $"{Host(ctx)}/blob/gone/{Uri.EscapeDataString(id)}";

    static string PageUrl(HttpContext ctx, Item it) =>
        $"{Host(ctx)}/view/{it.BlobKey}/{Uri.EscapeDataString(it.FullName)}";

    /// <summary>preview/{id}'s entity: media as bytes, documents and others as a page; trans_path
    /// once the file is "transcoded" (the stand-in does not convert, it serves the same bytes).</summary>
    public static object PreviewOf(HttpContext ctx, Item it) => new
    {
        trans_path = it.TranscodeStatus == "success" ? BlobUrl(ctx, it) : "",
        preview_path = Names.FileType(it.Ext) is "image" or "video" or "music" ? BlobUrl(ctx, it) : PageUrl(ctx, it),
    };

    static bool NeedsTranscode(string ext) => ext.ToLowerInvariant() is "3gp" or "avi" or "mov";

    /// <summary>A live file of the user (a version counts while its file is live), or null.</summary>
    static Item? LiveFile(Store s, string owner, string? id) =>
        s.Get(owner, id) is { IsFolder: false, BlobKey: not null } it && s.IsLive(it) ? it : null;

    /// <summary>Puts stored bytes in a folder: a file of that name gets a new version, or stays as
    /// it is when it already has that content; a folder of that name makes the file take a free name.</summary>
    static Item Place(Store s, string owner, string disk, string parent, string fileName, long bytes, string hash, string blobKey)
    {
        var same = s.Children(owner, disk, parent).FirstOrDefault(i => string.Equals(i.FullName, fileName, StringComparison.OrdinalIgnoreCase));
        if (same is { IsFolder: false } && same.Hash == hash && same.Bytes == bytes) return same;
        if (same is { IsFolder: true })
        {
            var (b, x) = Names.Split(fileName);
            string free = s.UniqueName(owner, disk, parent, b, x);
            fileName = x == "" ? free : free + "." + x;
        }
        var it = s.AddFile(owner, disk, parent, fileName, bytes, hash, blobKey);
        it.TranscodeStatus = NeedsTranscode(it.Ext) ? "wait" : "none";
        return it;
    }

    // ---- upload ------------------------------------------------------------------------------

    /// <summary>upload_params: one inner array per chunk, each with the chunk's absolute URL. An
    /// empty log has no chunk but still gets one array: the client's moss hash counts one chunk
    /// and reads its array before it sees the log is empty (it then deletes it and sends nothing).</summary>
    static object Params(HttpContext ctx, Upload up) => new
    {
        upload_token = up.Token,
        upload_params = Enumerable.Range(0, Math.Max(up.Count, 1))
            .Select(i => new[] { new { key = "url", request_type = "url", value = $"{Host(ctx)}/upload/{up.Token}/{i}" } }),
    };

    /// <summary>The query both upload starts share: storage, file_name, byte, fingerprint.</summary>
    static (Upload? Up, IResult? Error) NewUpload(HttpContext ctx, ServerSettings cfg, bool log)
    {
        string fileName = Api.Query(ctx, "file_name") ?? "";
        string fp = Api.Query(ctx, "fingerprint") ?? "";
        if (!long.TryParse(Api.Query(ctx, "byte"), out long bytes) || bytes < 0 || bytes == 0 && !log)
            return (null, Api.Fail("400", "文件大小无效"));
        if (fp == "")
            return (null, Api.Fail("400", "缺少文件指纹"));
        if (!log && !Names.Valid(fileName))
            return (null, Api.Fail("400", Names.InvalidMessage));
        return (new Upload
        {
            Token = Api.NewToken(), Owner = ctx.Caller().User, IsLog = log, FileName = fileName, Bytes = bytes,
            Fingerprint = fp, Storage = Api.Query(ctx, "storage") ?? cfg.Storage, ChunkSize = cfg.ChunkSize, Created = DateTime.Now,
        }, null);
    }

    /// <summary>GET file/{parent}?storage&amp;file_name&amp;byte&amp;fingerprint&amp;disk_type.
    /// 201 (instant upload) when bytes with that fingerprint are stored already: the file is then
    /// put in the folder at once. Otherwise 200 with the chunk URLs.</summary>
    static IResult StartUpload(string parent, HttpContext ctx, Store store, Accounts accounts, ServerSettings cfg)
    {
        var who = ctx.Caller();
        var (up, error) = NewUpload(ctx, cfg, log: false);
        if (up == null) return error!;
        lock (store.Sync)
        {
            if (parent == "0") up.Disk = Disk(Api.Query(ctx, "disk_type"));
            else if (store.Get(who.User, parent) is { IsFolder: true } f && store.IsLive(f)) up.Disk = f.DiskType;
            else return Api.Fail("410", "目标文件夹不存在或已被删除");
            up.Parent = parent;
            if (store.UsedBytes(who.User) + up.Bytes > accounts.QuotaOf(who.Account, cfg))
                return Api.Fail("413", "空间不足，无法上传");

            var stored = store.All.FirstOrDefault(i => !i.IsFolder && i.Hash == up.Fingerprint && i.Bytes == up.Bytes
                                                      && i.BlobKey != null && File.Exists(store.BlobPath(i.BlobKey)));
            if (stored != null)
            {
                var it = Place(store, who.User, up.Disk, parent, up.FileName, up.Bytes, up.Fingerprint, stored.BlobKey!);
                store.Save();
                return Api.Envelope("201", "秒传成功", TreeEndpoints.ResourceItem(store, it));
            }
            State(store).Uploads[up.Token] = up;
            store.Save();
        }
        return Api.Ok(Params(ctx, up));
    }

    /// <summary>GET logfile?storage&amp;file_name&amp;byte&amp;fingerprint: the client's error log.
    /// 201 when this user sent that log before. An empty log (byte 0) is taken like any other.</summary>
    static IResult StartLog(HttpContext ctx, Store store, ServerSettings cfg)
    {
        var (up, error) = NewUpload(ctx, cfg, log: true);
        if (up == null) return error!;
        lock (store.Sync)
        {
            var st = State(store);
            if (st.Logs.Any(l => l.Owner == up.Owner && l.Fingerprint == up.Fingerprint && l.Bytes == up.Bytes))
                return Api.Envelope("201", "日志已收到", null);
            st.Uploads[up.Token] = up;
            store.Save();
        }
        return Api.Ok(Params(ctx, up));
    }

    /// <summary>S3-style error body; the client cuts the text between &lt;Code&gt; and &lt;/Code&gt;.
    /// AccessDenied is never used: the client's retry after it is broken (contract §10.16).</summary>
    static IResult S3Error(int status, string code, string message) =>
        Results.Content($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{code}</Code><Message>{WebUtility.HtmlEncode(message)}</Message></Error>",
            "application/xml", Encoding.UTF8, status);

    /// <summary>The chunk's upload and expected size, or an XML error.</summary>
    static (Upload? Up, IResult? Error) PartTarget(Store store, string token, int index)
    {
        lock (store.Sync)
        {
            if (!State(store).Uploads.TryGetValue(token, out var up))
                return (null, S3Error(404, "NoSuchUpload", NoUpload));
            if (index < 0 || index >= up.Count)
                return (null, S3Error(400, "InvalidPart", $"分片序号应为 0 到 {up.Count - 1}"));
            return (up, null);
        }
    }

    /// <summary>Reads the whole request body (one chunk, plus a little room for multipart headers).</summary>
    static async Task<byte[]?> ReadBody(HttpContext ctx, long expected)
    {
        if (ctx.Features.Get<IHttpMaxRequestBodySizeFeature>() is { IsReadOnly: false } limit)
            limit.MaxRequestBodySize = expected + 65536;
        try
        {
            using var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms, ctx.RequestAborted);
            return ms.ToArray();
        }
        catch (Exception ex) when (ex is IOException or BadHttpRequestException or OperationCanceledException)
        {
            return null;   // the client stopped mid-chunk (pause) or sent too much
        }
    }

    /// <summary>PUT /upload/{token}/{i} (moss): the raw chunk. 200 with an empty body.</summary>
    static async Task<IResult> PutPart(string token, int index, HttpContext ctx, Store store)
    {
        var (up, error) = PartTarget(store, token, index);
        if (up == null) return error!;
        return SavePart(ctx, store, up, index, await ReadBody(ctx, up.SizeOf(index)));
    }

    /// <summary>POST /upload/{token}/{i} (openstack): multipart form whose "file0" part holds the
    /// chunk and ends at the closing boundary the client sends; a body without one is read to its end.</summary>
    static async Task<IResult> PostPart(string token, int index, HttpContext ctx, Store store)
    {
        var (up, error) = PartTarget(store, token, index);
        if (up == null) return error!;
        var body = await ReadBody(ctx, up.SizeOf(index));
        if (body == null) return SavePart(ctx, store, up, index, null);
        if (!MediaTypeHeaderValue.TryParse(ctx.Request.ContentType, out var type) || type.Boundary.Length == 0)
            return S3Error(400, "MalformedPOSTRequest", "需要 multipart/form-data 与 boundary");
        var data = FilePart(body, HeaderUtilities.RemoveQuotes(type.Boundary).ToString());
        if (data == null) return S3Error(400, "MalformedPOSTRequest", "没有找到 file0 部分");
        return SavePart(ctx, store, up, index, data);
    }

    /// <summary>The bytes of the part named file0. A closing boundary, if a sender adds one, is dropped.</summary>
    static byte[]? FilePart(byte[] body, string boundary)
    {
        byte[] first = Encoding.ASCII.GetBytes("--" + boundary), next = Encoding.ASCII.GetBytes("\r\n--" + boundary),
               close = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");
        if (!body.AsSpan().StartsWith(first)) return null;
        int pos = 0;
        while (true)
        {
            int headEnd = body.AsSpan(pos).IndexOf("\r\n\r\n"u8);
            if (headEnd < 0) return null;
            string headers = Encoding.UTF8.GetString(body, pos, headEnd);
            int start = pos + headEnd + 4;
            if (headers.Contains("name=\"file0\"", StringComparison.Ordinal))
            {
                var data = body.AsSpan(start);
                if (data.EndsWith("\r\n"u8) && data[..^2].EndsWith(close)) data = data[..^(close.Length + 2)];
                else if (data.EndsWith(close)) data = data[..^close.Length];
                return data.ToArray();
            }
            int n = body.AsSpan(start).IndexOf(next);
            if (n < 0) return null;
            pos = start + n + 2;
        }
    }

    static IResult SavePart(HttpContext ctx, Store store, Upload up, int index, byte[]? data)
    {
        long expected = up.SizeOf(index);
        if (data == null || data.Length != expected)
            return S3Error(400, "IncompleteBody", $"分片 {index} 应为 {expected} 字节，收到 {(data == null ? "不完整的数据" : data.Length + " 字节")}");
        string etag = Convert.ToHexStringLower(MD5.HashData(data));
        string dir = PartsDir(store, up.Token);
        Directory.CreateDirectory(dir);
        string tmp = Path.Combine(dir, $"{index}.{Api.NewToken()[..8]}.tmp");
        File.WriteAllBytes(tmp, data);
        lock (store.Sync)
        {
            if (!State(store).Uploads.ContainsKey(up.Token))
            {
                File.Delete(tmp);
                return S3Error(404, "NoSuchUpload", NoUpload);
            }
            File.Move(tmp, Path.Combine(dir, index.ToString()), overwrite: true);
            up.Parts.RemoveAll(p => p.Index == index);
            up.Parts.Add(new UploadPart { Index = index, ETag = etag, Size = data.Length, LastModified = DateTime.Now });
            up.Parts.Sort((a, b) => a.Index.CompareTo(b.Index));
            store.Save();
        }
        ctx.Response.Headers.ETag = "\"" + etag + "\"";
        return Results.Ok();
    }

    /// <summary>GET file/swift/{token}: the stored parts in chunk order (resume, contract §5.4).</summary>
    static IResult ListParts(string token, HttpContext ctx, Store store)
    {
        lock (store.Sync)
        {
            if (!State(store).Uploads.TryGetValue(token, out var up) || up.Owner != ctx.Caller().User)
                return Api.Fail("410", NoUpload);
            return Api.Ok(up.Parts.Select(p => new { PartNumber = p.Index + 1, LastModified = Api.Date(p.LastModified), p.ETag, p.Size }).ToList());
        }
    }

    /// <summary>POST file/swift/batch/delete {paramslist:[{upload_token, cloud_file_key_num}]}.
    /// cloud_file_key_num is a position in file/swift's list, not a PartNumber.</summary>
    static async Task<IResult> DeleteParts(HttpContext ctx, Store store)
    {
        var body = await Api.Body(ctx);
        var list = Api.ParseList<Dictionary<string, string>>(body.Get("paramslist"));
        if (list == null) return Api.Fail("400", "没有要删除的分片");
        lock (store.Sync)
        {
            foreach (var group in list.GroupBy(d => d.GetValueOrDefault("upload_token") ?? ""))
            {
                if (!State(store).Uploads.TryGetValue(group.Key, out var up))
                    return Api.Fail("410", NoUpload);
                var listed = up.Parts.ToList();
                foreach (var d in group)
                    if (int.TryParse(d.GetValueOrDefault("cloud_file_key_num"), out int k) && k >= 0 && k < listed.Count)
                    {
                        up.Parts.Remove(listed[k]);
                        File.Delete(Path.Combine(PartsDir(store, up.Token), listed[k].Index.ToString()));
                    }
            }
            store.Save();
        }
        return Api.Ok(null, "删除成功");
    }

    /// <summary>The client's fingerprint of content made of these parts (contract §5.1).</summary>
    static string Fingerprint(Upload up, List<string> etags)
    {
        if (etags.Count == 0) return Convert.ToHexStringLower(MD5.HashData(Array.Empty<byte>()));   // an empty log
        if (up.Storage != "moss")
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(string.Concat(etags))));
        if (up.Bytes <= up.ChunkSize) return etags[0];
        return Convert.ToHexStringLower(MD5.HashData(etags.SelectMany(Convert.FromHexString).ToArray())) + "-" + etags.Count;
    }

    /// <summary>POST file/complete or logfile/complete {upload_token}: joins the parts. A file goes
    /// into its folder (same name: the older one becomes a version); a log into DataDir/logs.</summary>
    static async Task<IResult> Complete(HttpContext ctx, Store store, bool log)
    {
        string token = (await Api.Body(ctx)).Get("upload_token") ?? "";
        Upload? up;
        List<UploadPart> parts;
        lock (store.Sync)
        {
            if (!State(store).Uploads.TryGetValue(token, out up) || up.IsLog != log)
                return Api.Fail("410", NoUpload);
            parts = up.Parts.ToList();
        }
        for (int i = 0; i < up.Count; i++)
            if (i >= parts.Count || parts[i].Index != i || parts[i].Size != up.SizeOf(i))
                return Api.Fail("400", $"分片不完整：第 {i + 1} 片（共 {up.Count} 片）没有上传");
        string fp = Fingerprint(up, parts.Select(p => p.ETag).ToList());
        // A log's moss fingerprint counts its chunks as len/C+1 (contract §10.11): compare the hash only.
        if (log ? fp.Split('-')[0] != up.Fingerprint.Split('-')[0] : fp != up.Fingerprint)
            return Api.Fail("400", "文件指纹与上传的内容不符，请重新上传");

        string key = Api.NewToken();
        var now = DateTime.Now;
        string target = log
            ? Path.Combine(store.DataDir, "logs", up.Owner, $"{now:yyyyMMdd-HHmmss}-{key[..6]}.log")
            : store.BlobPath(key);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        string tmp = target + ".tmp";
        using (var output = File.Create(tmp))
            foreach (var p in parts)
                using (var input = File.OpenRead(Path.Combine(PartsDir(store, token), p.Index.ToString())))
                    input.CopyTo(output);

        object? entity = null;
        string message = "上传成功";
        lock (store.Sync)
        {
            var st = State(store);
            if (!st.Uploads.Remove(token))
            {
                File.Delete(tmp);
                return Api.Fail("410", NoUpload);
            }
            if (log)
            {
                File.Move(tmp, target);
                st.Logs.Add(new LogRecord { Owner = up.Owner, Fingerprint = up.Fingerprint, Bytes = up.Bytes, ClientName = up.FileName, Path = target, Received = now });
            }
            else if (up.Parent != "0" && !(store.Get(up.Parent) is { } folder && store.IsLive(folder)))
            {
                File.Delete(tmp);
                message = "目标文件夹不存在或已被删除";
            }
            else
            {
                File.Move(tmp, target);
                var it = Place(store, up.Owner, up.Disk, up.Parent, up.FileName, up.Bytes, up.Fingerprint, key);
                if (it.BlobKey != key) File.Delete(target);   // it had this content already
                entity = TreeEndpoints.ResourceItem(store, it);
            }
            store.Save();
        }
        try { Directory.Delete(PartsDir(store, token), recursive: true); }
        catch (IOException) { }
        return entity != null || log ? Api.Ok(entity, message) : Api.Fail("410", message);
    }

    // ---- download, preview, edit, transcode --------------------------------------------------

    /// <summary>POST download {files_list:"[ids]"}: a byte URL for every id, always 200.</summary>
    static async Task<IResult> Download(HttpContext ctx, Store store)
    {
        var who = ctx.Caller();
        var ids = Api.ParseList<string>((await Api.Body(ctx)).Get("files_list"));
        var map = new Dictionary<string, string>();
        lock (store.Sync)
            foreach (var id in ids ?? new())
                map[id] = LiveFile(store, who.User, id) is { } it ? BlobUrl(ctx, it) : GoneUrl(ctx, id);
        return Api.Ok(map);
    }

    /// <summary>GET preview/{id}: {trans_path, preview_path}.</summary>
    static IResult Preview(string id, HttpContext ctx, Store store)
    {
        lock (store.Sync)
            return LiveFile(store, ctx.Caller().User, id) is { } it ? Api.Ok(PreviewOf(ctx, it)) : Api.Fail("410", Gone);
    }

    /// <summary>GET edit/{id}: {edit_path}, a page (the stand-in has no online editor).</summary>
    static IResult Edit(string id, HttpContext ctx, Store store)
    {
        lock (store.Sync)
            return LiveFile(store, ctx.Caller().User, id) is { } it ? Api.Ok(new { edit_path = PageUrl(ctx, it) + "?edit=1" }) : Api.Fail("410", Gone);
    }

    /// <summary>POST file/transtate {file_number}: a video is marked transcoded at once
    /// (transcode_status success, trans_path set); there is no real conversion.</summary>
    static async Task<IResult> Transtate(HttpContext ctx, Store store)
    {
        string? id = (await Api.Body(ctx)).Get("file_number");
        lock (store.Sync)
        {
            if (LiveFile(store, ctx.Caller().User, id) is not { } it) return Api.Fail("410", Gone);
            if (Names.FileType(it.Ext) != "video") return Api.Fail("400", "只有视频文件可以转码");
            it.TranscodeStatus = "success";
            store.Save();
        }
        return Api.Ok(null, "转码完成");
    }

    // ---- byte URLs ---------------------------------------------------------------------------

    static readonly FileExtensionContentTypeProvider ContentTypes = new();

    /// <summary>GET /blob/{key}/{name}: the bytes, 206 for a Range. A range starting at or past the
    /// end (a finished download resumed asks for bytes=&lt;size&gt;-) gets 416 with an XML &lt;Code&gt;.</summary>
    static IResult Blob(string key, string name, HttpContext ctx, Store store)
    {
        string path = store.BlobPath(key);
        if (!IsKey(key) || !File.Exists(path))
            return S3Error(404, "NoSuchKey", Gone);
        long length = new FileInfo(path).Length;
        var range = ctx.Request.GetTypedHeaders().Range;
        if (range?.Ranges.Count == 1 && range.Ranges.First().From is long from && from >= length)
        {
            ctx.Response.Headers.ContentRange = $"bytes */{length}";
            return S3Error(416, "InvalidRange", $"请求的起点 {from} 超出文件长度 {length}");
        }
        string type = ContentTypes.TryGetContentType(name, out var t) ? t : "application/octet-stream";
        return Results.File(path, type, enableRangeProcessing: true);
    }

    /// <summary>GET /view/{key}/{name}[?edit=1]: a plain page for a document.</summary>
    static IResult View(string key, string name, HttpContext ctx, Store store)
    {
        string path = store.BlobPath(key);
        bool found = IsKey(key) && File.Exists(path);
        string title = WebUtility.HtmlEncode(name);
        string body = !found
            ? "<p>文件不存在或已被删除。</p>"
            : $"<p>大小：{new FileInfo(path).Length:N0} 字节</p>" +
              (Api.Query(ctx, "edit") == "1" ? "<p>本地替身服务器没有在线编辑。请下载后编辑，再上传同名文件，它会成为新版本。</p>"
                                             : "<p>本地替身服务器不能在网页中显示这种文档。</p>") +
              $"<p><a href=\"/blob/{key}/{Uri.EscapeDataString(name)}\">下载 {title}</a></p>";
        return Results.Content(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title>" +
            "<style>body{font-family:sans-serif;margin:2em}</style></head>" +
            $"<body><h1>{title}</h1>{body}<p><small>本地替身服务器</small></p></body></html>",
            "text/html; charset=utf-8", Encoding.UTF8, found ? 200 : 404);
    }
}
