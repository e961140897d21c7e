using System.Text.Json;

/// <summary>Issue 3, part 1b: browsing and changing the folder tree (contract §3, §4).
/// Roots: "0" with disk_type cloud / backup / recycle. Ids are item numbers.</summary>
public static class TreeEndpoints
{
    public static void Map(WebApplication app, RouteGroupBuilder api, RouteGroupBuilder authed)
    {
        authed.MapGet("/folder/content/{id}", FolderContent);
        authed.MapGet("/resource/search", Search);
        authed.MapGet("/fileOrFolder/info/{number}", Info);
        authed.MapGet("/file/histories/{id}", Histories);
        authed.MapPost("/folder/tree", FolderTree);
        authed.MapPost("/rename", Rename);
        authed.MapPost("/operationFileOrFolder", Operation);
    }

    const string Gone = "文件或文件夹不存在或已被删除";

    // ---- shapes shared with later parts ------------------------------------------------------

    /// <summary>One item as the client's lists read it (contract §0.5.1, ResourceItem).</summary>
    public static Dictionary<string, object?> ResourceItem(Store s, Item it) => new()
    {
        ["number"] = it.Number,
        ["parent_number"] = s.ParentNumberOf(it),
        ["type"] = it.IsFolder ? "folder" : "file",
        ["file_type"] = it.IsFolder ? "folder" : Names.FileType(it.Ext),
        ["name"] = it.Name,
        ["file_ext"] = it.Ext,
        ["bytes"] = it.IsFolder ? 0 : it.Bytes,
        ["last_update_date"] = Api.Date(it.Updated),
        ["disk_type"] = it.DiskType,
        ["is_history"] = it.VersionOf == null && s.HasVersions(it),
        ["hash"] = it.Hash,
        ["is_lock"] = it.IsLock,
        ["lock_reason"] = it.LockReason,
        ["transcode_status"] = it.TranscodeStatus,
        ["share_count"] = s.ShareCount(it),
        ["parent_path_number"] = s.PathNumbers(it),
    };

    /// <summary>fileOrFolder/info: every key any of its four callers reads (contract §3.3).</summary>
    public static Dictionary<string, object?> InfoOf(Store s, Item it)
    {
        var d = ResourceItem(s, it);
        var below = it.IsFolder ? s.Descendants(it.Owner, it.DiskType, it.Number) : new List<Item>();
        d["folder_size"] = below.Where(i => !i.IsFolder).Sum(i => i.Bytes);
        d["folder_count"] = below.Count(i => i.IsFolder);
        d["folder_file_count"] = below.Count(i => !i.IsFolder);
        d["parent_path_name"] = s.PathNames(it);
        d["created_date"] = Api.Date(it.Created);
        return d;
    }

    static object Page(IEnumerable<Item> source, Store s, HttpContext ctx, bool withPathNames = false)
    {
        var all = source.ToList();
        int offset = Math.Max(Api.QueryInt(ctx, "offset") ?? 0, 0);
        int? limit = Api.QueryInt(ctx, "limit");
        var page = all.Skip(offset);
        if (limit is > 0) page = page.Take(limit.Value);
        return new
        {
            total = all.Count,
            datas = page.Select(it =>
            {
                var d = ResourceItem(s, it);
                if (withPathNames) d["parent_path_name"] = s.PathNames(it);
                return d;
            }).ToList(),
        };
    }

    static bool IsCategory(string? c) => c is "document" or "image" or "video" or "music" or "other";

    static string Disk(string? diskType) => diskType == "backup" ? "backup" : "cloud";

    /// <summary>A live folder of the user, or null.</summary>
    static Item? LiveFolder(Store s, string owner, string number) =>
        s.Get(owner, number) is { IsFolder: true } f && s.IsLive(f) ? f : null;

    // ---- browsing ----------------------------------------------------------------------------

    /// <summary>GET folder/content/{id}?is_rec&amp;is_star&amp;category&amp;offset&amp;limit&amp;disk_type</summary>
    static IResult FolderContent(string id, HttpContext ctx, Store store)
    {
        var who = ctx.Caller();
        bool rec = Api.Query(ctx, "is_rec") == "true";
        string? category = Api.Query(ctx, "category");
        string? diskType = Api.Query(ctx, "disk_type");
        lock (store.Sync)
        {
            List<Item> list;
            if (id == "0" && diskType == "recycle")
                list = store.RecycleBin(who.User).ToList();
            else if (id == "0")
                list = rec ? store.Descendants(who.User, Disk(diskType), "0")
                           : Store.SortForList(store.Children(who.User, Disk(diskType), "0")).ToList();
            else if (LiveFolder(store, who.User, id) is { } folder)
                list = rec ? store.Descendants(who.User, folder.DiskType, folder.Number)
                           : Store.SortForList(store.Children(who.User, folder.DiskType, folder.Number)).ToList();
            else
                return Api.Fail("410", "文件夹不存在或已被删除");
            if (IsCategory(category))
                list = list.Where(i => !i.IsFolder && Names.FileType(i.Ext) == category).ToList();
            return Api.Ok(Page(list, store, ctx));
        }
    }

    /// <summary>GET resource/search?category&amp;searchName&amp;offset&amp;limit&amp;is_get_path_name —
    /// the whole drive (cloud and backup), recycle bin excluded.</summary>
    static IResult Search(HttpContext ctx, Store store)
    {
        var who = ctx.Caller();
        string? category = Api.Query(ctx, "category");
        string text = (Api.Query(ctx, "searchName") ?? "").Trim();
        bool pathNames = Api.Query(ctx, "is_get_path_name") == "true";
        lock (store.Sync)
        {
            var found = store.All.Where(i => i.Owner == who.User && i.VersionOf == null && store.IsLive(i));
            if (IsCategory(category))
                found = found.Where(i => !i.IsFolder && Names.FileType(i.Ext) == category);
            if (text != "")
                found = found.Where(i => i.FullName.Contains(text, StringComparison.OrdinalIgnoreCase));
            var list = found.OrderBy(i => i.IsFolder ? 0 : 1).ThenByDescending(i => i.Updated).ThenBy(i => i.FullName, StringComparer.OrdinalIgnoreCase);
            return Api.Ok(Page(list, store, ctx, pathNames), text == "" ? "操作成功" : "搜索完成");
        }
    }

    /// <summary>GET fileOrFolder/info/{number}?type&amp;is_path. All keys are always sent.</summary>
    static IResult Info(string number, HttpContext ctx, Store store)
    {
        var who = ctx.Caller();
        lock (store.Sync)
        {
            if (number == "0")
            {
                // Not sent by the client (it tests parent_number != "0"), but answer it sensibly.
                string disk = Disk(Api.Query(ctx, "disk_type"));
                var below = store.Descendants(who.User, disk, "0");
                return Api.Ok(new Dictionary<string, object?>
                {
                    ["number"] = "0", ["parent_number"] = "0", ["type"] = "folder", ["file_type"] = "folder",
                    ["name"] = disk == "backup" ? "备份文件夹" : "我的云盘", ["file_ext"] = "", ["bytes"] = 0,
                    ["folder_size"] = below.Where(i => !i.IsFolder).Sum(i => i.Bytes),
                    ["folder_count"] = below.Count(i => i.IsFolder), ["folder_file_count"] = below.Count(i => !i.IsFolder),
                    ["disk_type"] = disk, ["parent_path_number"] = "", ["parent_path_name"] = "",
                    ["last_update_date"] = Api.Date(DateTime.Now),
                });
            }
            var it = store.Get(who.User, number);
            if (it == null || !store.IsLive(it))
                return Api.Fail("410", Gone);
            return Api.Ok(InfoOf(store, it));
        }
    }

    /// <summary>GET file/histories/{id}: the old versions of a file, newest first.</summary>
    static IResult Histories(string id, HttpContext ctx, Store store)
    {
        var who = ctx.Caller();
        lock (store.Sync)
        {
            var it = store.Get(who.User, id);
            if (it == null || !store.IsLive(it))
                return Api.Fail("410", Gone);
            var versions = it.IsFolder || it.VersionOf != null ? new List<Item>() : store.Versions(it);
            return Api.Ok(versions.Select(v => ResourceItem(store, v)).ToList());
        }
    }

    // ---- changes -----------------------------------------------------------------------------

    /// <summary>POST folder/tree {number, disk_type?, paramslist}. paramslist is a JSON array of
    /// either plain names (new-folder dialog: ["新建文件夹"] → a free name such as "新建文件夹(1)")
    /// or "/a/b" paths relative to the parent (folder upload: existing folders are reused,
    /// missing levels made). Answer: [{name: as requested, number, new_name}] in request order.</summary>
    static async Task<IResult> FolderTree(HttpContext ctx, Store store)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        string parent = body.Get("number") ?? "0";
        var entries = Api.ParseList<string>(body.Get("paramslist"));
        if (entries == null || entries.Count == 0)
            return Api.Fail("400", "没有要创建的文件夹");
        lock (store.Sync)
        {
            string disk;
            if (parent == "0") disk = Disk(body.Get("disk_type"));
            else if (LiveFolder(store, who.User, parent) is { } pf) disk = pf.DiskType;
            else return Api.Fail("410", "目标文件夹不存在或已被删除");

            foreach (var e in entries)
            {
                var segments = e.StartsWith('/') ? e.Split('/', StringSplitOptions.RemoveEmptyEntries) : new[] { e };
                if (segments.Length == 0 || !segments.All(Names.Valid))
                    return Api.Fail("400", Names.InvalidMessage + "：" + e);
            }

            var answer = new List<object>();
            // Paths already resolved in this request, so "/a/b" lands in the "a" made for "/a"
            // even when that one had to be called "a(1)".
            var byPath = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in entries)
            {
                Item folder;
                if (!e.StartsWith('/'))
                {
                    folder = store.AddFolder(who.User, disk, parent, store.UniqueName(who.User, disk, parent, e, ""));
                }
                else
                {
                    string at = parent, path = "";
                    folder = null!;
                    foreach (var seg in e.Split('/', StringSplitOptions.RemoveEmptyEntries))
                    {
                        path += "/" + seg;
                        if (!byPath.TryGetValue(path, out folder!))
                            byPath[path] = folder =
                                store.Children(who.User, disk, at).FirstOrDefault(i => i.IsFolder && string.Equals(i.Name, seg, StringComparison.OrdinalIgnoreCase))
                                ?? store.AddFolder(who.User, disk, at, store.UniqueName(who.User, disk, at, seg, ""));
                        at = folder.Number;
                    }
                }
                answer.Add(new { name = e, number = folder.Number, new_name = folder.Name });
            }
            store.Save();
            return Api.Ok(answer, "创建成功");
        }
    }

    /// <summary>POST rename {name, number, type}. For a file, name is normally the new base name;
    /// a trailing known extension (e.g. "a.pdf") changes the extension too.</summary>
    static async Task<IResult> Rename(HttpContext ctx, Store store)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        string name = body.Get("name") ?? "";
        if (!Names.Valid(name))
            return Api.Fail("400", Names.InvalidMessage);
        lock (store.Sync)
        {
            var it = store.Get(who.User, body.Get("number"));
            if (it == null || it.VersionOf != null || !store.IsLive(it))
                return Api.Fail("410", Gone);
            string newName = name, newExt = it.Ext;
            if (!it.IsFolder)
            {
                var (b, x) = Names.Split(name);
                if (x != "" && (string.Equals(x, it.Ext, StringComparison.OrdinalIgnoreCase) || Names.KnownExt(x)))
                    (newName, newExt) = (b, x);
            }
            if (newName == it.Name && newExt == it.Ext)
                return Api.Ok(null, "重命名成功");
            string full = newExt == "" ? newName : newName + "." + newExt;
            if (store.NameTaken(who.User, it.DiskType, it.ParentNumber, full, it))
                return Api.Fail("409", "该位置已有同名文件或文件夹：" + full);
            it.Name = newName;
            it.Ext = newExt;
            it.Updated = DateTime.Now;
            store.Save();
            return Api.Ok(null, "重命名成功");
        }
    }

    sealed record Target(string number, string? type);

    /// <summary>POST operationFileOrFolder {action, number, disk_type?, files_list}.
    /// move/copy into folder `number` ("0" + disk_type = a root); recycle, restore, delete (for good).
    /// All items are checked before anything changes.</summary>
    static async Task<IResult> Operation(HttpContext ctx, Store store, Accounts accounts, ServerSettings cfg)
    {
        var who = ctx.Caller();
        var body = await Api.Body(ctx);
        string action = body.Get("action") ?? "";
        var targets = Api.ParseList<Target>(body.Get("files_list"));
        if (targets == null || targets.Count == 0)
            return Api.Fail("400", "没有选择文件或文件夹");
        lock (store.Sync)
        {
            var picked = new List<Item>();
            foreach (var t in targets)
            {
                var it = store.Get(who.User, t.number);
                if (it == null) return Api.Fail("410", Gone);
                if (!picked.Contains(it)) picked.Add(it);
            }
            var now = DateTime.Now;
            switch (action)
            {
                case "move":
                case "copy":
                {
                    string dest = body.Get("number") ?? "";
                    string disk;
                    if (dest == "0") disk = Disk(body.Get("disk_type"));
                    else if (LiveFolder(store, who.User, dest) is { } df) disk = df.DiskType;
                    else return Api.Fail("410", "目标文件夹不存在或已被删除");
                    var destChain = dest == "0" ? new List<Item>() : store.Ancestors(store.Get(dest)!).Append(store.Get(dest)!).ToList();
                    foreach (var it in picked)
                    {
                        if (!store.IsLive(it) || (action == "move" && it.VersionOf != null)) return Api.Fail("410", Gone);
                        if (it.IsFolder && destChain.Contains(it))
                            return Api.Fail("400", "不能将文件夹" + (action == "move" ? "移动" : "复制") + "到自身或其子文件夹中");
                    }
                    if (action == "copy")
                    {
                        long adding = picked.Sum(it => it.IsFolder ? store.Descendants(it.Owner, it.DiskType, it.Number).Sum(i => i.Bytes) : it.Bytes);
                        if (store.UsedBytes(who.User) + adding > accounts.QuotaOf(who.Account, cfg))
                            return Api.Fail("413", "空间不足，无法复制");
                        foreach (var it in picked)
                            store.CopyTo(it, disk, dest, store.UniqueName(who.User, disk, dest, it.Name, it.Ext));
                        store.Save();
                        return Api.Ok(null, "复制成功");
                    }
                    foreach (var it in picked)
                    {
                        if (it.ParentNumber == dest && it.DiskType == disk) continue;
                        it.Name = store.UniqueName(who.User, disk, dest, it.Name, it.Ext, it);
                        it.ParentNumber = dest;
                        if (it.DiskType != disk) store.SetDisk(it, disk);
                    }
                    store.Save();
                    return Api.Ok(null, "移动成功");
                }
                case "recycle":
                    if (picked.Any(it => it.VersionOf != null || !store.IsLive(it))) return Api.Fail("410", Gone);
                    foreach (var it in picked)
                    {
                        it.Recycled = true;
                        it.RecycledAt = now;
                    }
                    store.Save();
                    return Api.Ok(null, "已移入回收站");
                case "restore":
                    if (picked.Any(it => !it.Recycled || it.VersionOf != null)) return Api.Fail("410", "回收站中没有该文件或文件夹");
                    foreach (var it in picked)
                    {
                        it.Recycled = false;
                        it.RecycledAt = null;
                        // The old place is gone (deleted, or itself in the bin): back to the root.
                        if (it.ParentNumber != "0" && !(store.Get(it.ParentNumber) is { } p && store.IsLive(p)))
                            it.ParentNumber = "0";
                        it.Name = store.UniqueName(who.User, it.DiskType, it.ParentNumber, it.Name, it.Ext, it);
                    }
                    store.Save();
                    return Api.Ok(null, "还原成功");
                case "delete":
                    foreach (var it in picked)
                        if (store.Get(it.Number) != null) store.Remove(it);   // may have gone with a folder above
                    store.Save();
                    return Api.Ok(null, "删除成功");
                default:
                    return Api.Fail("400", "不支持的操作：" + action);
            }
        }
    }
}
