using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;

/// <summary>Issue 3, part 1a: version check, ticket, login, token refresh and check, temporary
/// token and its web pages, logout, quota and chunk size (contract §1, §2).</summary>
public static class SessionEndpoints
{
    /// <summary>Login tickets from client/tempticket: ticket → expiry. Used once.</summary>
    static readonly ConcurrentDictionary<string, DateTime> Tickets = new();
    /// <summary>Temporary tokens for the web pages: token → (user, expiry).</summary>
    static readonly ConcurrentDictionary<string, (string User, DateTime Expires)> TempTokens = new();
    /// <summary>How long a replaced refresh token still works (two client threads refreshing at once).</summary>
    static readonly TimeSpan RefreshGrace = TimeSpan.FromSeconds(60);

    public static void Map(WebApplication app, RouteGroupBuilder api, RouteGroupBuilder authed)
    {
        api.MapPost("/client/info", VersionCheck);
        api.MapPost("/test/client/info", VersionCheck);
        app.MapMethods("/update/{**path}", new[] { "GET", "HEAD" }, UpdateFile);
        api.MapGet("/client/tempticket", TempTicket);
        api.MapPost("/user/login", Login);
        api.MapPost("/user/refresh/token", Refresh);

        authed.MapGet("/check/token", (HttpContext ctx) =>
        {
            var who = ctx.Caller();
            return Api.Ok(new { user_number = who.User, authtoken_expire_time = Api.Date(who.Session.AccessExpires) }, "令牌有效");
        });

        authed.MapGet("/logout", (HttpContext ctx, Store store) =>
        {
            var who = ctx.Caller();
            lock (store.Sync)
            {
                store.Sessions.Remove(who.Session);
                store.Save();
            }
            return Api.Ok(null, "已退出登录");
        });

        authed.MapGet("/userinfo", (HttpContext ctx, Store store, Accounts accounts, ServerSettings cfg) =>
        {
            var who = ctx.Caller();
            long used;
            lock (store.Sync) used = store.UsedBytes(who.User);
            return Api.Ok(new
            {
                total_space = accounts.QuotaOf(who.Account, cfg),
                used_space = used,
                user_number = who.User,
                username = who.Account.Username,
                name = who.Account.Name,
                email = who.Account.Email,
                avatar = who.Account.Avatar,
            });
        });

        authed.MapGet("/info", (ServerSettings cfg) => Api.Ok(new { chunk_size = cfg.ChunkSize }));

        authed.MapGet("/temp/token", (HttpContext ctx, ServerSettings cfg) =>
        {
            var now = DateTime.Now;
            foreach (var (k, v) in TempTokens) if (v.Expires < now) TempTokens.TryRemove(k, out _);
            string token = Api.NewToken();
            TempTokens[token] = (ctx.Caller().User, now.AddMinutes(cfg.TempTokenMinutes));
            return Api.Ok(new { web_url = WebUrl(ctx), temp_token = token, expires = Api.Date(now.AddMinutes(cfg.TempTokenMinutes)) });
        });

        MapWebPages(app);
    }

    /// <summary>This server's own web address, e.g. "http://localhost:5080/web/" (ends with '/').</summary>
    static string WebUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/web/";

    // ---- version check ---------------------------------------------------------------------

    /// <summary>The files under UpdateDir (none when it is not set or missing).</summary>
    static List<string> UpdateFiles(ServerSettings cfg) =>
        cfg.UpdateDir != "" && Directory.Exists(cfg.UpdateDir)
            ? Directory.EnumerateFiles(cfg.UpdateDir, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal).ToList()
            : new();

    /// <summary>A path under UpdateDir as the client appends it to %AppData%\Rec\RecUpDate\:
    /// relative, '\'-separated, "" for UpdateDir itself.</summary>
    static string PackagePath(ServerSettings cfg, string path) =>
        string.Join('\\', Segments(cfg, path));

    static string[] Segments(ServerSettings cfg, string path) =>
        Path.GetRelativePath(cfg.UpdateDir, path) is var rel && rel == "." ? Array.Empty<string>() : rel.Split(Path.DirectorySeparatorChar);

    /// <summary>update_package: base64 applied three times to {"client_package":[…],"client_sqls":{}}
    /// (contract §1.1). Every folder under UpdateDir, the folder itself first (path ""), with an
    /// empty file_md5, so that the client creates it; then every file with its MD5 (lower-case hex),
    /// size and a URL of its raw bytes under /update/, which the client writes as it gets them.
    /// No files: the empty package.</summary>
    static string Package(HttpContext ctx, ServerSettings cfg, bool empty)
    {
        var entries = new List<object>();
        var files = empty ? new() : UpdateFiles(cfg);
        if (files.Count > 0)
        {
            var folders = Directory.EnumerateDirectories(cfg.UpdateDir, "*", SearchOption.AllDirectories).Append(cfg.UpdateDir);
            foreach (var dir in folders.Order(StringComparer.Ordinal))
                entries.Add(new { file_download = "", file_path = PackagePath(cfg, dir), file_md5 = "", file_size = 0L });
            foreach (var file in files)
            {
                string md5;
                long size;
                using (var stream = File.OpenRead(file))
                {
                    size = stream.Length;
                    md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(stream));
                }
                string url = TransferEndpoints.Host(ctx) + "/update/" + string.Join('/', Segments(cfg, file).Select(Uri.EscapeDataString));
                entries.Add(new { file_download = url, file_path = PackagePath(cfg, file), file_md5 = md5, file_size = size });
            }
        }
        string json = JsonSerializer.Serialize(new { client_package = entries, client_sqls = new Dictionary<string, object>() }, Api.Json);
        return Enumerable.Range(0, 3).Aggregate(json, (s, _) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)));
    }

    /// <summary>GET /update/{path}: a package file's bytes as they are (no auth, like the blob URLs).</summary>
    static IResult UpdateFile(string path, ServerSettings cfg)
    {
        if (cfg.UpdateDir == "") return Results.NotFound();
        string full = Path.GetFullPath(Path.Combine(cfg.UpdateDir, path));
        if (!full.StartsWith(Path.TrimEndingDirectorySeparator(cfg.UpdateDir) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(full))
            return Results.NotFound();
        return Results.File(full, "application/octet-stream");
    }

    static async Task<IResult> VersionCheck(HttpContext ctx, ServerSettings cfg)
    {
        var body = await Api.Body(ctx);
        string? terminal = body.Get("client_terminal_type");
        string version = body.Get("client_version") ?? "";
        if (terminal != null && terminal != "pc_client")
            return Api.Fail("400", "不支持的客户端类型：" + terminal);
        bool same = version == cfg.CurrentVersion;
        return Api.Ok(new
        {
            current_version = cfg.CurrentVersion,
            is_upgrade = !same && cfg.ForceUpgrade,
            update_package = Package(ctx, cfg, empty: same),   // the client reads it only when the versions differ
        }, same ? "当前已是最新版本" : "发现新版本 " + cfg.CurrentVersion);
    }

    // ---- ticket and login --------------------------------------------------------------------

    static IResult TempTicket(HttpContext ctx, ServerSettings cfg)
    {
        if (Api.Query(ctx, "clientid") != cfg.ClientId)
            return Api.Fail("403", "客户端标识无效");
        var now = DateTime.Now;
        foreach (var (k, exp) in Tickets) if (exp < now) Tickets.TryRemove(k, out _);
        string ticket = Api.NewToken();
        var expires = now.AddMinutes(cfg.TicketMinutes);
        Tickets[ticket] = expires;
        return Api.Ok(new { tempticket = ticket, expires = Api.Date(expires) });
    }

    static async Task<IResult> Login(HttpContext ctx, Store store, Accounts accounts, ServerSettings cfg)
    {
        string ticket = Api.Query(ctx, "tempticket") ?? "";
        string sign = Api.Query(ctx, "sign") ?? "";
        string enc = (await Api.Body(ctx)).Get("msg_encrypt") ?? "";
        if (enc == "" || sign == "")
            return Api.Fail("400", "登录请求不完整");

        // sign = MD5(SignatureToken + "msg_encrypt=<E>&tempticket=<T>"), upper-case hex.
        string expected = Api.Md5Upper(cfg.SignatureToken + "msg_encrypt=" + enc + "&tempticket=" + ticket);
        if (!string.Equals(sign, expected, StringComparison.OrdinalIgnoreCase))
            return Api.Fail("403", "签名校验失败");
        if (!Tickets.TryRemove(ticket, out var ticketExpires) || ticketExpires < DateTime.Now)
            return Api.Fail("4016", "登录票据无效或已过期，请重新登录");

        Dictionary<string, JsonElement>? msg;
        try
        {
            // 12 random characters, then the JSON: drop everything before the first '{'.
            string plain = Api.Decrypt(enc, cfg.AesKey);
            int brace = plain.IndexOf('{');
            msg = brace < 0 ? null : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(plain[brace..]);
        }
        catch (Exception ex) when (ex is FormatException or System.Security.Cryptography.CryptographicException or JsonException)
        {
            msg = null;
        }
        if (msg == null)
            return Api.Fail("400", "登录数据无法解密");

        string Field(string k) => msg.TryGetValue(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
        string type = Field("type");
        if (type != "account" && type != "nusoap")   // "nusoap" (unified identity) uses the same accounts
            return Api.Fail("400", "不支持的登录方式：" + type);
        var acc = accounts.ByLogin(Field("username"));
        if (acc == null || acc.Password != Field("password"))
            return Api.Fail("403", "用户名或密码错误");
        if (acc.Disabled)
            return Api.Fail("4014", "账号已被停用");

        var now = DateTime.Now;
        var session = new Session
        {
            AccessToken = Api.NewToken(),
            RefreshToken = Api.NewToken(),
            UserNumber = acc.UserNumber,
            Created = now,
            AccessExpires = now.AddMinutes(cfg.AccessTokenMinutes),
            RefreshExpires = now.AddDays(cfg.RefreshTokenDays),
            PasswordStamp = Api.PasswordStamp(acc.Password),
        };
        lock (store.Sync)
        {
            store.Sessions.Add(session);
            store.Save();
        }
        return Api.Ok(new { msg_encrypt = TokenAnswer(session, acc, cfg, now) }, "登录成功");
    }

    /// <summary>The encrypted token payload: 16 random alphanumerics, then JSON with every key
    /// the client reads after login or refresh (contract §1.3, §1.4).</summary>
    static string TokenAnswer(Session s, Account acc, ServerSettings cfg, DateTime now)
    {
        string json = JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            ["system_time"] = Api.Date(now),
            ["x_auth_token"] = s.AccessToken,
            ["refresh_token"] = s.RefreshToken,
            ["authtoken_expire_time"] = Api.Date(s.AccessExpires),
            ["user_number"] = acc.UserNumber,
            ["username"] = acc.Username,
            ["name"] = acc.Name,
            ["email"] = acc.Email,
            ["avatar"] = acc.Avatar,
            ["storage"] = cfg.Storage,
        }, Api.Json);
        return Api.Encrypt(Api.RandomAlnum(16) + json, cfg.AesKey);
    }

    /// <summary>POST user/refresh/token. The client's timer fires exactly at expiry, so an access
    /// token that has just expired is accepted here. 4011/4017/4013/4018 send the client back to login.</summary>
    static async Task<IResult> Refresh(HttpContext ctx, Store store, Accounts accounts, ServerSettings cfg)
    {
        var body = await Api.Body(ctx);
        string refresh = body.Get("refresh_token") ?? "";
        string header = Uri.UnescapeDataString(ctx.Request.Headers["X-auth-token"].ToString());
        if (body.Get("clientid") != cfg.ClientId)
            return Api.Fail("4013", "客户端标识无效，请重新登录");
        var now = DateTime.Now;
        lock (store.Sync)
        {
            var s = refresh == "" ? null : store.Sessions.FirstOrDefault(x => x.RefreshToken == refresh);
            bool grace = false;
            if (s == null && refresh != "")
            {
                s = store.Sessions.FirstOrDefault(x => x.PreviousRefreshToken == refresh && x.RefreshedAt + RefreshGrace > now);
                grace = s != null;
            }
            if (s == null)
                return Api.Fail("4011", "登录已失效，请重新登录");
            if (s.RefreshExpires < now)
            {
                store.Sessions.Remove(s);
                store.Save();
                return Api.Fail("4017", "登录已过期，请重新登录");
            }
            if (!grace && header != "" && header != s.AccessToken)
                return Api.Fail("4018", "令牌与登录会话不符，请重新登录");
            var (acc, code, msg) = Api.CheckAccount(accounts, s);
            if (acc == null)
            {
                store.Sessions.Remove(s);
                store.Save();
                return Api.Fail(code!, msg!);
            }
            if (!grace)
            {
                s.PreviousRefreshToken = s.RefreshToken;
                s.RefreshedAt = now;
                s.AccessToken = Api.NewToken();
                s.RefreshToken = Api.NewToken();
                s.AccessExpires = now.AddMinutes(cfg.AccessTokenMinutes);
                s.RefreshExpires = now.AddDays(cfg.RefreshTokenDays);
                store.Save();
            }
            return Api.Ok(new { msg_encrypt = TokenAnswer(s, acc, cfg, now) }, "刷新成功");
        }
    }

    // ---- the web pages opened with a temporary token (contract §1.8) -------------------------

    static void MapWebPages(WebApplication app)
    {
        var web = app.MapGroup("/web");

        // login_terminal?redirect=<web_url><page>&token=<temp_token>
        web.MapGet("/login_terminal", (HttpContext ctx) =>
        {
            string token = Api.Query(ctx, "token") ?? "";
            string redirect = Api.Query(ctx, "redirect") ?? "";
            if (UserOf(token) == null) return Expired();
            if (redirect.StartsWith(WebUrl(ctx), StringComparison.OrdinalIgnoreCase))
                return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "token=" + Uri.EscapeDataString(token));
            return Page("已登录", "<p>已登录。请从客户端打开要访问的页面。</p>");
        });

        web.MapGet("/profile", (HttpContext ctx, Store store, Accounts accounts, ServerSettings cfg) =>
        {
            if (AccountOf(ctx, accounts) is not { } acc) return Expired();
            long used;
            lock (store.Sync) used = store.UsedBytes(acc.UserNumber);
            string groups = string.Join("、", accounts.GroupsOf(acc.UserNumber).Select(g => g.GroupName));
            return Page("个人中心", Table(
                ("用户编号", acc.UserNumber), ("登录名", acc.Username), ("姓名", acc.Name), ("邮箱", acc.Email),
                ("群组", groups == "" ? "（无）" : groups),
                ("已用空间", $"{used:N0} 字节"), ("总空间", $"{accounts.QuotaOf(acc, cfg):N0} 字节")));
        });

        web.MapGet("/windows_update", (HttpContext ctx, Accounts accounts, ServerSettings cfg) =>
        {
            if (AccountOf(ctx, accounts) is null) return Expired();
            int files = UpdateFiles(cfg).Count;
            return Page("Windows 客户端", Table(("当前版本", cfg.CurrentVersion), ("更新包", files == 0 ? "无" : $"{files} 个文件")) +
                "<p>客户端启动时会自动检查版本。</p>");
        });

        web.MapGet("/recdrive", (HttpContext ctx, Store store, Accounts accounts) =>
        {
            if (AccountOf(ctx, accounts) is not { } acc) return Expired();
            int folders, files, recycled;
            lock (store.Sync)
            {
                var live = store.All.Where(i => i.Owner == acc.UserNumber && i.VersionOf == null && store.IsLive(i)).ToList();
                folders = live.Count(i => i.IsFolder);
                files = live.Count - folders;
                recycled = store.RecycleBin(acc.UserNumber).Count();
            }
            return Page("我的网盘", Table(("文件夹", folders.ToString()), ("文件", files.ToString()), ("回收站", recycled.ToString())));
        });

        web.MapGet("/updatelog", (ServerSettings cfg) =>
            Page("更新日志", Table(("当前版本", cfg.CurrentVersion)) + "<p>本地替身服务器没有更新记录。</p>"));
    }

    static string? UserOf(string token) =>
        TempTokens.TryGetValue(token, out var t) && t.Expires > DateTime.Now ? t.User : null;

    static Account? AccountOf(HttpContext ctx, Accounts accounts) =>
        UserOf(Api.Query(ctx, "token") ?? "") is { } user ? accounts.ByNumber(user) : null;

    static IResult Expired() =>
        Page("链接已失效", "<p>链接已失效，请从客户端重新打开。</p>", StatusCodes.Status403Forbidden);

    static string Table(params (string Key, string Value)[] rows) =>
        "<table>" + string.Concat(rows.Select(r => $"<tr><th>{WebUtility.HtmlEncode(r.Key)}</th><td>{WebUtility.HtmlEncode(r.Value)}</td></tr>")) + "</table>";

    static IResult Page(string title, string bodyHtml, int status = StatusCodes.Status200OK) =>
        Results.Content(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title>" +
            "<style>body{font-family:sans-serif;margin:2em}th{text-align:left;padding-right:1em}</style></head>" +
            $"<body><h1>{WebUtility.HtmlEncode(title)}</h1>{bodyHtml}<p><small>本地替身服务器</small></p></body></html>",
            "text/html; charset=utf-8", Encoding.UTF8, status);
}
