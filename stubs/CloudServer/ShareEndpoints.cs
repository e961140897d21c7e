using System.Globalization;
using System.Text.Json;

/// <summary>One share: items of the owner's drive given to users, to groups, or to whoever has
/// the link (and its password, if it has one).</summary>
public sealed class Share
{
    public string Number { get; set; } = "";
    /// <summary>user_number of the owner.</summary>
    public string Owner { get; set; } = "";
    /// <summary>"link", "user" or "group".</summary>
    public string Type { get; set; } = "link";
    public string Title { get; set; } = "";
    /// <summary>The shared items (files and folders of the owner); a folder brings everything in it.</summary>
    public List<string> Resources { get; set; } = new();
    /// <summary>user_numbers (user share) or group_numbers (group share); empty for a link.</summary>
    public List<string> Targets { get; set; } = new();
    /// <summary>Last day the share can be opened, "yyyy-MM-dd"; null = no end.</summary>
    public string? Date { get; set; }
    /// <summary>Link shares only; null = none.</summary>
    public string? Password { get; set; }
    public DateTime Created { get; set; }
    /// <summary>share_view_count: times opened by someone other than the owner (share/target/info/).</summary>
    public int Views { get; set; }
    /// <summary>Link shares: users who opened it (with the right password). They get it in
    /// share/user/list, which is what "shared with me by link" means here.</summary>
    public List<string> Visitors { get; set; } = new();
    /// <summary>Group shares: members who left it.</summary>
    public List<string> Left { get; set; } = new();
}

public sealed class ShareState
{
    public List<Share> Shares { get; set; } = new();
}

/// <summary>Issue 5, part 3: shares, user search and groups (contract §8, §0.5.2-0.5.3, §10).
/// Kept in the state file under "shares". The owner can always open a share; anyone else must
/// be one of its users, a member of one of its groups (and not have left), or, for a link, have
/// the share number and password. Expiry and password are checked for them.</summary>
public static class ShareEndpoints
{
    public static void Map(WebApplication app, RouteGroupBuilder api, RouteGroupBuilder authed)
    {
        var store = app.Services.GetRequiredService<Store>();
        store.ShareCount = it => Shares(store).Count(s => s.Resources.Contains(it.Number));
        store.ItemsRemoved += gone =>
        {
            var numbers = gone.Select(i => i.Number).ToHashSet();
            foreach (var s in Shares(store)) s.Resources.RemoveAll(numbers.Contains);
        };

        authed.MapGet("/userSearch", UserSearch);
        authed.MapGet("/groups", MyGroups);
        authed.MapPost("/share/create", Create);
        authed.MapPost("/share/edit", Edit);
        authed.MapPost("/share/delete", Delete);
        authed.MapGet("/share/list", MyShares);
        authed.MapGet("/share/user/list", SharedWithMe);
        authed.MapGet("/share/info", Info);
        authed.MapPost("/share/target/info", TargetInfo);   // the client sends "share/target/info/"; routing ignores the slash
        authed.MapGet("/share/resource/list", ResourceList);
        authed.MapPost("/share/target/resource/list", TargetResourceList);
        authed.MapGet("/share/resource/info/{share_number}", ResourceInfo);
        authed.MapPost("/share/download", Download);
        authed.MapPost("/share/preview", Preview);
        authed.MapPost("/share/resource/tran", Transcode);
        authed.MapPost("/share/saveResource", Save);

        // share_url: a plain page naming the share (the client has no way to open a link itself).
        app.MapGet("/s/{number}", (string number, Accounts accounts) =>
        {
            lock (store.Sync)
            {
                var s = Find(store, number);
                if (s == null) return Results.Text("分享不存在或已被取消", "text/plain; charset=utf-8", statusCode: 404);
                return Results.Text(
                    $"分享：{s.Title}\n分享者：{accounts.ByNumber(s.Owner)?.Name ?? s.Owner}\n分享编号：{s.Number}\n" +
                    $"有效期至：{s.Date ?? "永久"}\n提取码：{(string.IsNullOrEmpty(s.Password) ? "无" : "需要")}\n",
                    "text/plain; charset=utf-8");
            }
        });
    }

    const string NoShare = "分享不存在或已被取消";
    const string NotInShare = "文件不在该分享中，或已被删除";

    static List<Share> Shares(Store s) => s.Part<ShareState>("shares").Shares;

    static Share? Find(Store s, string? number) => Shares(s).FirstOrDefault(x => x.Number == number);

    // ---- who may open a share ----------------------------------------------------------------

    /// <summary>Is the user one the share is given to (not the owner)?</summary>
    static bool IsRecipient(Accounts accounts, Share s, string user) => s.Type switch
    {
        "user" => s.Targets.Contains(user),
        "group" => !s.Left.Contains(user) && s.Targets.Any(g => accounts.GroupByNumber(g)?.Members.Contains(user) == true),
        _ => false,
    };

    static bool Expired(Share s) =>
        s.Date != null && DateTime.ParseExact(s.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture) < DateTime.Today;

    /// <summary>null when the user may open the share, else the answer refusing it.
    /// <paramref name="password"/> is what the request carries (share_constraint.password or
    /// share_password, "" when empty); null when the request carries none, in which case a link
    /// with a password is open only to those who already opened it with the password.</summary>
    static IResult? Refusal(Accounts accounts, Share? s, string user, string? password)
    {
        if (s == null) return Api.Fail("410", NoShare);
        if (s.Owner == user) return null;
        if (s.Type != "link" && !IsRecipient(accounts, s, user)) return Api.Fail("410", NoShare);
        if (Expired(s)) return Api.Fail("403", $"分享已过期（有效期至 {s.Date}）");
        if (s.Type == "link" && !string.IsNullOrEmpty(s.Password))
        {
            if (password == null ? !s.Visitors.Contains(user) : password == "") return Api.Fail("403", "请输入提取码");
            if (password != null && password != s.Password) return Api.Fail("403", "提取码错误");
        }
        return null;
    }

    /// <summary>The password a request carries in its share_constraint (JSON text): "" when the
    /// constraint has none, null when the request has no share_constraint at all.</summary>
    static string? CarriedPassword(string? constraintJson, bool present)
    {
        if (!present) return null;
        var (_, password, _) = ParseConstraint(constraintJson);
        return password ?? "";
    }

    /// <summary>share_constraint {"ip","host","date","password"} as JSON text; missing or null
    /// fields give null. ok is false when the text is not JSON.</summary>
    static (string? Date, string? Password, bool Ok) ParseConstraint(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return (null, null, true);
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return (null, null, doc.RootElement.ValueKind == JsonValueKind.Null);
            string? Str(string key) => doc.RootElement.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            return (Str("date"), Str("password"), true);
        }
        catch (JsonException) { return (null, null, false); }
    }

    /// <summary>An expiry date as the client sends it ("2030-01-01"; "2030-1-1" and "2030/1/1"
    /// too) → "yyyy-MM-dd"; empty → null.</summary>
    static bool TryDay(string? text, out string? day)
    {
        day = null;
        if (string.IsNullOrWhiteSpace(text)) return true;
        if (!DateTime.TryParseExact(text.Trim(), new[] { "yyyy-M-d", "yyyy/M/d", "yyyy-M-d H:m:s" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return false;
        day = d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return true;
    }

    // ---- items inside a share ----------------------------------------------------------------

    /// <summary>The owner's live item if it is shared or inside a shared folder.</summary>
    static Item? InShare(Store store, Share s, string? number)
    {
        var it = store.Get(s.Owner, number);
        if (it == null || it.VersionOf != null || !store.IsLive(it)) return null;
        for (Item? cur = it; cur != null; cur = cur.ParentNumber == "0" ? null : store.Get(cur.ParentNumber))
            if (s.Resources.Contains(cur.Number)) return it;
        return null;
    }

    /// <summary>The share's top items that are still live.</summary>
    static IEnumerable<Item> Tops(Store store, Share s) =>
        Store.SortForList(s.Resources.Select(n => InShare(store, s, n)).OfType<Item>().Distinct());

    /// <summary>ResourceItem with parent_number and parent_path_number seen from the share: the
    /// top items have parent "0", and the path holds only the folders inside the share.</summary>
    static Dictionary<string, object?> ShareResourceItem(Store store, Share s, Item it)
    {
        var d = TreeEndpoints.ResourceItem(store, it);
        var ancestors = store.Ancestors(it);
        int top = ancestors.FindIndex(a => s.Resources.Contains(a.Number));
        d["parent_number"] = top < 0 ? "0" : it.ParentNumber;
        d["parent_path_number"] = top < 0 ? "/" : "/" + string.Join("/", ancestors.Skip(top).Select(a => a.Number));
        return d;
    }

    /// <summary>The listing of share/resource/list and share/target/resource/list: "0" = the
    /// share's top items, else a folder in the share; is_rec lists everything below, folders
    /// included, parents before children (a folder download).</summary>
    static IResult Listing(Store store, Share s, string? folder, bool rec)
    {
        List<Item> list;
        if (string.IsNullOrEmpty(folder) || folder == "0")
        {
            list = new List<Item>();
            foreach (var top in Tops(store, s))
            {
                list.Add(top);
                if (rec && top.IsFolder) list.AddRange(store.Descendants(s.Owner, top.DiskType, top.Number));
            }
        }
        else if (InShare(store, s, folder) is { IsFolder: true } f)
            list = rec ? store.Descendants(s.Owner, f.DiskType, f.Number)
                       : Store.SortForList(store.Children(s.Owner, f.DiskType, f.Number)).ToList();
        else
            return Api.Fail("410", "文件夹不在该分享中，或已被删除");
        return Api.Ok(list.Distinct().Select(i => ShareResourceItem(store, s, i)).ToList());
    }

    // ---- shapes ------------------------------------------------------------------------------

    /// <summary>ShareItem (contract §0.5.2), also the entity of share/info and share/target/info/.
    /// The password is shown to the owner and to those who opened the link with it; others get "".</summary>
    static Dictionary<string, object?> ShareItem(HttpContext ctx, Accounts accounts, Share s, string viewer)
    {
        var owner = accounts.ByNumber(s.Owner);
        bool knowsPassword = viewer == s.Owner || s.Visitors.Contains(viewer);
        return new()
        {
            ["share_number"] = s.Number,
            ["share_url"] = $"{TransferEndpoints.Host(ctx)}/s/{s.Number}",
            ["share_title"] = s.Title,
            ["share_description"] = null,
            ["share_view_count"] = s.Views,
            ["share_type"] = s.Type,
            ["share_created_date"] = Api.Date(s.Created),
            ["share_creater_number"] = s.Owner,
            ["share_creater_username"] = owner?.Username ?? "",
            ["share_creater_name"] = owner?.Name ?? "",
            ["share_sharers"] = Sharers(accounts, s),
            ["share_constraint"] = new Dictionary<string, object?>
            {
                ["ip"] = null, ["host"] = null, ["date"] = s.Date,
                ["password"] = knowsPassword ? s.Password ?? "" : "",
            },
        };
    }

    /// <summary>Always an array (BrowseShare and the edit dialog only read an array):
    /// users or groups with their current names; empty for a link.</summary>
    static List<Dictionary<string, object?>> Sharers(Accounts accounts, Share s) => s.Type switch
    {
        "user" => s.Targets.Select(u => accounts.ByNumber(u) is { } a
            ? new Dictionary<string, object?> { ["sharer_number"] = u, ["sharer_name"] = a.Name, ["sharer_avatar"] = a.Avatar }
            : new Dictionary<string, object?> { ["sharer_number"] = u, ["sharer_name"] = u, ["sharer_avatar"] = "" }).ToList(),
        "group" => s.Targets.Select(g => new Dictionary<string, object?>
            { ["sharer_number"] = g, ["sharer_name"] = accounts.GroupByNumber(g)?.GroupName ?? g, ["sharer_avatar"] = "" }).ToList(),
        _ => new(),
    };

    static object Page(HttpContext ctx, List<Dictionary<string, object?>> all)
    {
        int offset = Math.Max(Api.QueryInt(ctx, "offset") ?? 0, 0);
        int? limit = Api.QueryInt(ctx, "limit");
        var page = all.Skip(offset);
        if (limit is > 0) page = page.Take(limit.Value);
        return new { total = all.Count, datas = page.ToList() };
    }

    /// <summary>share_type "user|group|link" (the client's "|" may arrive as %7C; ASP.NET has
    /// decoded it); empty = all types. search_name is matched in the title.</summary>
    static IEnumerable<Share> Filter(HttpContext ctx, IEnumerable<Share> shares)
    {
        var types = (Api.Query(ctx, "share_type") ?? "").Split('|', ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string name = (Api.Query(ctx, "search_name") ?? "").Trim();
        if (types.Length > 0) shares = shares.Where(s => types.Contains(s.Type));
        if (name != "") shares = shares.Where(s => s.Title.Contains(name, StringComparison.OrdinalIgnoreCase));
        return shares.OrderByDescending(s => s.Created);
    }

    /// <summary>A JSON array inside a string field; a bare value counts as a one-item list
    /// (share/delete sends sharer_target_number as a plain user number).</summary>
    static List<string>? ParseList(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return new List<string>();
        if (!text.TrimStart().StartsWith('[')) return new List<string> { text.Trim() };
        try
        {
            using var doc = JsonDocument.Parse(text);
            return doc.RootElement.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString()! : e.GetRawText()).ToList();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException) { return null; }
    }

    // ---- users and groups --------------------------------------------------------------------

    /// <summary>GET userSearch?username=text: other enabled users whose login name, name, email or
    /// number contains the text (all of them for an empty text).</summary>
    static IResult UserSearch(HttpContext ctx, Accounts accounts)
    {
        var who = ctx.Caller();
        string text = (Api.Query(ctx, "username") ?? "").Trim();
        var found = accounts.Users.Where(u => !u.Disabled && u.UserNumber != who.User &&
            (text == "" || new[] { u.Username, u.Name, u.Email, u.UserNumber }.Any(f => f.Contains(text, StringComparison.OrdinalIgnoreCase))));
        return Api.Ok(found.Select(u => new
        {
            user_number = u.UserNumber, username = u.Username, name = u.Name, avatar = u.Avatar, gender = u.Gender, email = u.Email,
        }).ToList());
    }

    /// <summary>GET groups?group_review=adopt: the caller's groups.</summary>
    static IResult MyGroups(HttpContext ctx, Accounts accounts)
    {
        var mine = accounts.GroupsOf(ctx.Caller().User)
            .Select(g => new { group_number = g.GroupNumber, group_name = g.GroupName, member_count = g.Members.Count }).ToList();
        return Api.Ok(new { total = mine.Count, datas = mine });
    }

    // ---- create, edit, delete ----------------------------------------------------------------

    /// <summary>Checks sharer_target_number for the share type: existing users other than the
    /// caller, or groups the caller is in; nothing for a link.</summary>
    static (List<string>? Targets, IResult? Error) Targets(Accounts accounts, string type, string user, string? json)
    {
        if (type == "link") return (new List<string>(), null);
        var list = ParseList(json);
        if (list == null) return (null, Api.Fail("400", "sharer_target_number 格式有误"));
        list = list.Distinct().ToList();
        if (list.Count == 0) return (null, Api.Fail("400", type == "user" ? "请添加要分享的用户" : "请选择要分享的群组"));
        foreach (var t in list)
        {
            if (type == "user" && t == user) return (null, Api.Fail("400", "不能给自己创建分享"));
            if (type == "user" && accounts.ByNumber(t) == null) return (null, Api.Fail("400", "用户不存在：" + t));
            if (type == "group" && accounts.GroupByNumber(t)?.Members.Contains(user) != true)
                return (null, Api.Fail("400", "群组不存在或你不在该群组中：" + t));
        }
        return (list, null);
    }

    /// <summary>The constraint of create/edit: (date, password); the password is kept for links only.</summary>
    static (string? Date, string? Password, IResult? Error) Constraint(string type, string? json)
    {
        var (rawDate, password, ok) = ParseConstraint(json);
        if (!ok) return (null, null, Api.Fail("400", "share_constraint 格式有误"));
        if (!TryDay(rawDate, out var day)) return (null, null, Api.Fail("400", "有效期格式有误，应为 yyyy-MM-dd：" + rawDate));
        if (day != null && string.CompareOrdinal(day, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) < 0)
            return (null, null, Api.Fail("400", "分享有效期不能为过去时间"));
        return (day, type == "link" && !string.IsNullOrEmpty(password) ? password : null, null);
    }

    /// <summary>POST share/create {share_title, resource_list, share_type, sharer_target_number, share_constraint}.</summary>
    static async Task<IResult> Create(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        string title = (body.Get("share_title") ?? "").Trim();
        string type = body.Get("share_type") switch
        {
            "user" or "用户分享" => "user",
            "group" or "群组分享" => "group",
            "link" or "链接分享" or "免密分享" => "link",
            var other => other ?? "",
        };
        if (type is not ("user" or "group" or "link")) return Api.Fail("400", "不支持的分享类型：" + type);
        if (title.Length is 0 or > 100) return Api.Fail("400", "分享标题为1-100个字符");
        var numbers = ParseList(body.Get("resource_list"));
        if (numbers == null || numbers.Count == 0) return Api.Fail("400", "没有选择要分享的文件或文件夹");
        var (targets, targetError) = Targets(accounts, type, who.User, body.Get("sharer_target_number"));
        if (targetError != null) return targetError;
        var (date, password, constraintError) = Constraint(type, body.Get("share_constraint"));
        if (constraintError != null) return constraintError;
        lock (store.Sync)
        {
            foreach (var n in numbers)
            {
                var it = store.Get(who.User, n);
                if (it == null || it.VersionOf != null || !store.IsLive(it)) return Api.Fail("410", "文件或文件夹不存在或已被删除");
                if (it.IsLock) return Api.Fail("400", "已锁定的文件不能分享：" + it.FullName);
            }
            var s = new Share
            {
                Number = store.NewNumber(), Owner = who.User, Type = type, Title = title, Resources = numbers.Distinct().ToList(),
                Targets = targets!, Date = date, Password = password, Created = DateTime.Now,
            };
            Shares(store).Add(s);
            store.Save();
            return Api.Ok(ShareItem(ctx, accounts, s, who.User), "分享成功");
        }
    }

    /// <summary>POST share/edit {share_number, sharer_target_number, share_constraint}: the owner
    /// sets the targets (users or groups), the expiry and, for a link, the password. A new
    /// password means those who opened the link must open it again.</summary>
    static async Task<IResult> Edit(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        lock (store.Sync)
        {
            var s = Find(store, body.Get("share_number"));
            if (s == null || s.Owner != who.User) return Api.Fail("410", NoShare);
            var (targets, targetError) = Targets(accounts, s.Type, who.User, body.Get("sharer_target_number"));
            if (targetError != null) return targetError;
            var (date, password, constraintError) = Constraint(s.Type, body.Get("share_constraint"));
            if (constraintError != null) return constraintError;
            if (password != s.Password) s.Visitors.Clear();
            s.Targets = targets!;
            s.Date = date;
            s.Password = password;
            store.Save();
            return Api.Ok(ShareItem(ctx, accounts, s, who.User), "分享已更新");
        }
    }

    /// <summary>POST share/delete {share_list, sharer_target_number?}. The owner's shares are
    /// deleted; a share given to the caller is left (a user share drops the caller from its
    /// users, a group share remembers that the caller left, a link forgets the caller's visit).
    /// sharer_target_number, when sent, must be the caller (contract §10.7, §10.8).</summary>
    static async Task<IResult> Delete(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        var numbers = ParseList(body.Get("share_list"));
        var leaving = ParseList(body.Get("sharer_target_number"));
        if (numbers == null || numbers.Count == 0) return Api.Fail("400", "没有选择分享");
        if (leaving == null || leaving.Any(u => u != who.User)) return Api.Fail("403", "只能退出分享给自己的分享");
        lock (store.Sync)
        {
            var picked = new List<Share>();
            foreach (var n in numbers.Distinct())
            {
                var s = Find(store, n);
                if (s == null || (s.Owner != who.User && !IsRecipient(accounts, s, who.User) && !s.Visitors.Contains(who.User)))
                    return Api.Fail("410", NoShare);
                picked.Add(s);
            }
            foreach (var s in picked)
            {
                if (s.Owner == who.User) Shares(store).Remove(s);
                else if (s.Type == "user") s.Targets.Remove(who.User);
                else if (s.Type == "group") s.Left.Add(who.User);
                else s.Visitors.Remove(who.User);
            }
            store.Save();
            return Api.Ok(null, picked.All(s => s.Owner == who.User) ? "分享已取消" : "已退出分享");
        }
    }

    // ---- lists and details -------------------------------------------------------------------

    /// <summary>GET share/list?group_number&amp;share_type&amp;tags&amp;search_name&amp;offset&amp;limit: my shares, newest first.</summary>
    static IResult MyShares(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        lock (store.Sync)
            return Api.Ok(Page(ctx, Filter(ctx, Shares(store).Where(s => s.Owner == who.User))
                .Select(s => ShareItem(ctx, accounts, s, who.User)).ToList()));
    }

    /// <summary>GET share/user/list?share_type&amp;search_name&amp;offset&amp;limit: shares given to
    /// me as a user, to a group I am in, or links I have opened. Expired ones are listed too
    /// (opening them is refused).</summary>
    static IResult SharedWithMe(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        lock (store.Sync)
            return Api.Ok(Page(ctx, Filter(ctx, Shares(store).Where(s => s.Owner != who.User &&
                    (IsRecipient(accounts, s, who.User) || (s.Type == "link" && s.Visitors.Contains(who.User)))))
                .Select(s => ShareItem(ctx, accounts, s, who.User)).ToList()));
    }

    /// <summary>GET share/info?share_number: one of my shares.</summary>
    static IResult Info(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        lock (store.Sync)
        {
            var s = Find(store, Api.Query(ctx, "share_number"));
            if (s == null || s.Owner != who.User) return Api.Fail("410", NoShare);
            return Api.Ok(ShareItem(ctx, accounts, s, who.User));
        }
    }

    /// <summary>POST share/target/info/ {share_number, share_constraint}: opening a share given to
    /// me, or a link by its number and password. Counts a view; a link opened with the right
    /// password is then listed in share/user/list and its password is in the answer.</summary>
    static async Task<IResult> TargetInfo(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        lock (store.Sync)
        {
            var s = Find(store, body.Get("share_number"));
            if (Refusal(accounts, s, who.User, CarriedPassword(body.Get("share_constraint"), body.ContainsKey("share_constraint"))) is { } no)
                return no;
            if (s!.Owner != who.User)
            {
                s.Views++;
                if (s.Type == "link" && !s.Visitors.Contains(who.User)) s.Visitors.Add(who.User);
                store.Save();
            }
            return Api.Ok(ShareItem(ctx, accounts, s, who.User));
        }
    }

    /// <summary>GET share/resource/list?share_number&amp;share_resource_number&amp;is_rec&amp;share_constraint
    /// (browsing my share; share_constraint is form-encoded JSON, decoded by ASP.NET).</summary>
    static IResult ResourceList(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        string? constraint = Api.Query(ctx, "share_constraint");
        lock (store.Sync)
        {
            var s = Find(store, Api.Query(ctx, "share_number"));
            if (Refusal(accounts, s, who.User, CarriedPassword(constraint, constraint != null)) is { } no) return no;
            return Listing(store, s!, Api.Query(ctx, "share_resource_number"), Api.Query(ctx, "is_rec") == "true");
        }
    }

    /// <summary>POST share/target/resource/list {share_number, share_resource_number, is_rec, share_constraint}.</summary>
    static async Task<IResult> TargetResourceList(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        lock (store.Sync)
        {
            var s = Find(store, body.Get("share_number"));
            if (Refusal(accounts, s, who.User, CarriedPassword(body.Get("share_constraint"), body.ContainsKey("share_constraint"))) is { } no)
                return no;
            return Listing(store, s!, body.Get("share_resource_number"), body.Get("is_rec") == "true");
        }
    }

    /// <summary>GET share/resource/info/{share_number}?share_resource_number (the image viewer).</summary>
    static IResult ResourceInfo(string share_number, HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        lock (store.Sync)
        {
            var s = Find(store, share_number);
            if (Refusal(accounts, s, who.User, null) is { } no) return no;
            if (InShare(store, s!, Api.Query(ctx, "share_resource_number")) is not { } it) return Api.Fail("410", NotInShare);
            return Api.Ok(new Dictionary<string, object?>
            {
                ["share_resource_number"] = it.Number, ["share_resource_name"] = it.Name, ["share_resource_ext"] = it.Ext,
                ["share_resource_type"] = it.IsFolder ? "folder" : Names.FileType(it.Ext), ["bytes"] = it.IsFolder ? 0 : it.Bytes,
                ["last_update_date"] = Api.Date(it.Updated),
            });
        }
    }

    // ---- bytes, preview, transcode, save -----------------------------------------------------

    /// <summary>The share of a request carrying share_number and share_constraint, and the answer
    /// refusing it if the caller may not open it.</summary>
    static (Share? Share, IResult? Error) Open(Store store, Accounts accounts, string user, Dictionary<string, string?> body)
    {
        var s = Find(store, body.Get("share_number"));
        return (s, Refusal(accounts, s, user, CarriedPassword(body.Get("share_constraint"), body.ContainsKey("share_constraint"))));
    }

    /// <summary>POST share/download {share_number, share_constraint, share_resources_list}: a
    /// UrlMap with every requested id, on the byte URLs POST download gives. As there, an id that
    /// is not a file of the share gets a URL answering 404, never a missing key (contract §10.25);
    /// a share the caller may not open is refused.</summary>
    static async Task<IResult> Download(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        var numbers = ParseList(body.Get("share_resources_list"));
        if (numbers == null || numbers.Count == 0) return Api.Fail("400", "没有选择要下载的文件");
        lock (store.Sync)
        {
            var (s, no) = Open(store, accounts, who.User, body);
            if (no != null) return no;
            var map = new Dictionary<string, string>();
            foreach (var n in numbers)
                map[n] = InShare(store, s!, n) is { IsFolder: false, BlobKey: not null } it
                    ? TransferEndpoints.BlobUrl(ctx, it) : TransferEndpoints.GoneUrl(ctx, n);
            return Api.Ok(map);
        }
    }

    /// <summary>POST share/preview {share_number, share_resource_number, share_constraint}:
    /// {trans_path, preview_path} as GET preview/{id} gives them.</summary>
    static async Task<IResult> Preview(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        lock (store.Sync)
        {
            var (s, no) = Open(store, accounts, who.User, body);
            if (no != null) return no;
            if (InShare(store, s!, body.Get("share_resource_number")) is not { IsFolder: false, BlobKey: not null } it)
                return Api.Fail("410", NotInShare);
            return Api.Ok(TransferEndpoints.PreviewOf(ctx, it));
        }
    }

    /// <summary>POST share/resource/tran {share_number, share_constraint, share_resource_number}:
    /// as file/transtate does for the owner, a shared video is marked transcoded at once.</summary>
    static async Task<IResult> Transcode(HttpContext ctx, Store store, Accounts accounts)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        lock (store.Sync)
        {
            var (s, no) = Open(store, accounts, who.User, body);
            if (no != null) return no;
            if (InShare(store, s!, body.Get("share_resource_number")) is not { IsFolder: false } it) return Api.Fail("410", NotInShare);
            if (Names.FileType(it.Ext) != "video") return Api.Fail("400", "只有视频文件可以转码");
            it.TranscodeStatus = "success";
            store.Save();
            return Api.Ok(null, "转码完成");
        }
    }

    sealed record SaveEntry(string share_resource_number, string? share_resource_type);

    /// <summary>POST share/saveResource {share_number, share_password?, target_number, disk_type?,
    /// paramslist}: copies the chosen share items (folders with everything in them) into a
    /// folder of the caller's own drive, with free names, counted against the caller's quota.</summary>
    static async Task<IResult> Save(HttpContext ctx, Store store, Accounts accounts, ServerSettings cfg)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        var entries = Api.ParseList<SaveEntry>(body.Get("paramslist"));
        if (entries == null || entries.Count == 0) return Api.Fail("400", "没有选择要保存的文件或文件夹");
        string dest = body.Get("target_number") ?? "0";
        lock (store.Sync)
        {
            var s = Find(store, body.Get("share_number"));
            // The client leaves share_password out when it is "" and sends null as JSON null.
            if (Refusal(accounts, s, who.User, body.Get("share_password") ?? "") is { } no) return no;
            var picked = new List<Item>();
            foreach (var e in entries)
            {
                if (InShare(store, s!, e.share_resource_number) is not { } it) return Api.Fail("410", NotInShare);
                if (!picked.Contains(it)) picked.Add(it);
            }
            string disk;
            if (dest == "0") disk = body.Get("disk_type") == "backup" ? "backup" : "cloud";
            else if (store.Get(who.User, dest) is { IsFolder: true } df && store.IsLive(df)) disk = df.DiskType;
            else return Api.Fail("410", "目标文件夹不存在或已被删除");
            if (dest != "0")
            {
                var chain = store.Ancestors(store.Get(dest)!).Append(store.Get(dest)!).ToList();
                if (picked.Any(chain.Contains)) return Api.Fail("400", "不能将文件夹保存到自身或其子文件夹中");
            }
            long adding = picked.Sum(it => it.IsFolder ? store.Descendants(it.Owner, it.DiskType, it.Number).Sum(i => i.Bytes) : it.Bytes);
            if (store.UsedBytes(who.User) + adding > accounts.QuotaOf(who.Account, cfg))
                return Api.Fail("413", "空间不足，无法保存");
            var saved = picked.Select(it => CopyInto(store, it, who.User, disk, dest, store.UniqueName(who.User, disk, dest, it.Name, it.Ext))).ToList();
            store.Save();
            return Api.Ok(saved.Select(i => TreeEndpoints.ResourceItem(store, i)).ToList(), $"已保存 {saved.Count} 项到我的网盘");
        }
    }

    /// <summary>A copy owned by <paramref name="owner"/> (folders deep); files share the bytes.</summary>
    static Item CopyInto(Store store, Item src, string owner, string disk, string parent, string name)
    {
        if (src.IsFolder)
        {
            var folder = store.AddFolder(owner, disk, parent, name);
            foreach (var child in Store.SortForList(store.Children(src.Owner, src.DiskType, src.Number)).ToList())
                CopyInto(store, child, owner, disk, folder.Number, child.Name);
            return folder;
        }
        var file = store.AddFile(owner, disk, parent, src.Ext == "" ? name : name + "." + src.Ext, src.Bytes, src.Hash, src.BlobKey);
        file.Name = name;   // AddFile splits the file name again; keep the source's own split
        file.Ext = src.Ext;
        file.TranscodeStatus = src.TranscodeStatus;
        return file;
    }
}
