using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

/// <summary>A file, a folder, or an old version of a file. Numbers are unique across users.
/// The two roots (cloud and backup) are not items: a top-level item has ParentNumber "0" and
/// its DiskType says which root.</summary>
public sealed class Item
{
    public string Number { get; set; } = "";
    /// <summary>user_number of the owner.</summary>
    public string Owner { get; set; } = "";
    /// <summary>"0" = the root of <see cref="DiskType"/>; otherwise a folder's number.
    /// For a version, see <see cref="Store.ParentNumberOf"/>.</summary>
    public string ParentNumber { get; set; } = "0";
    /// <summary>"folder" or "file".</summary>
    public string Type { get; set; } = "folder";
    /// <summary>Base name, without the extension.</summary>
    public string Name { get; set; } = "";
    /// <summary>Extension without the dot; "" for folders and extension-less files.</summary>
    public string Ext { get; set; } = "";
    public long Bytes { get; set; }
    /// <summary>"cloud" or "backup"; descendants follow their top folder.</summary>
    public string DiskType { get; set; } = "cloud";
    /// <summary>Put in the recycle bin itself (its descendants are hidden with it, not flagged).</summary>
    public bool Recycled { get; set; }
    public DateTime? RecycledAt { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    /// <summary>Content fingerprint as the client computes it (upload, instant upload).</summary>
    public string? Hash { get; set; }
    /// <summary>Name of the bytes file under <see cref="Store.FilesDir"/>; copies share it.</summary>
    public string? BlobKey { get; set; }
    /// <summary>Set on an old version: the number of the live file it belongs to.</summary>
    public string? VersionOf { get; set; }
    public bool IsLock { get; set; }
    public string? LockReason { get; set; }
    /// <summary>wait / progess / success / fail / none / notran (only read for 3gp/avi/mov).</summary>
    public string TranscodeStatus { get; set; } = "none";

    [JsonIgnore] public bool IsFolder => Type == "folder";
    [JsonIgnore] public string FullName => Ext == "" ? Name : Name + "." + Ext;
}

/// <summary>A login: the access token (X-auth-token) and the refresh token that renews it.</summary>
public sealed class Session
{
    public string AccessToken { get; set; } = "";
    public string RefreshToken { get; set; } = "";
    public string UserNumber { get; set; } = "";
    public DateTime Created { get; set; }
    public DateTime AccessExpires { get; set; }
    public DateTime RefreshExpires { get; set; }
    /// <summary>Hash of the password at login; a changed password ends the session (4012).</summary>
    public string PasswordStamp { get; set; } = "";
    /// <summary>The refresh token before the last refresh, still accepted for a short while so
    /// that two threads of the client refreshing at once both succeed.</summary>
    public string? PreviousRefreshToken { get; set; }
    public DateTime? RefreshedAt { get; set; }
}

/// <summary>What the state file holds.</summary>
public sealed class State
{
    public long NextNumber { get; set; } = 1000;
    public List<Item> Items { get; set; } = new();
    public List<Session> Sessions { get; set; } = new();
    /// <summary>State of later parts, one entry per name (see <see cref="Store.Part{T}"/>).</summary>
    public Dictionary<string, JsonNode?> Parts { get; set; } = new();
}

/// <summary>All server state, in memory and in DataDir/state.json; file bytes in DataDir/files/.
/// Every read or change happens under <c>lock (store.Sync)</c>; call <see cref="Save"/> after a change.</summary>
public sealed class Store
{
    public object Sync { get; } = new();
    public string DataDir { get; }
    public string StateFile { get; }
    /// <summary>Folder of file contents; an item's bytes are at <see cref="BlobPath"/>(item.BlobKey).</summary>
    public string FilesDir { get; }
    public List<Session> Sessions => state.Sessions;

    /// <summary>share_count of an item in lists (issue 5 sets this).</summary>
    public Func<Item, int> ShareCount { get; set; } = _ => 0;
    /// <summary>Raised (under the lock) with every item removed for good, descendants and
    /// versions included, before their bytes are freed.</summary>
    public event Action<IReadOnlyList<Item>>? ItemsRemoved;

    static readonly JsonSerializerOptions FileJson = new() { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly ILogger<Store> log;
    readonly State state;
    readonly Dictionary<string, Item> items = new(StringComparer.Ordinal);
    readonly Dictionary<string, object> parts = new(StringComparer.Ordinal);

    public Store(ServerSettings settings, ILogger<Store> log)
    {
        this.log = log;
        DataDir = settings.DataDir;
        StateFile = Path.Combine(DataDir, "state.json");
        FilesDir = Path.Combine(DataDir, "files");
        Directory.CreateDirectory(FilesDir);
        state = Load();
        foreach (var it in state.Items) items[it.Number] = it;
    }

    State Load()
    {
        if (!File.Exists(StateFile)) return new State();
        try
        {
            return JsonSerializer.Deserialize<State>(File.ReadAllText(StateFile), FileJson) ?? new State();
        }
        catch (JsonException ex)
        {
            string aside = StateFile + ".broken-" + DateTime.Now.ToString("yyyyMMddHHmmss");
            File.Move(StateFile, aside);
            log.LogError("state file unreadable ({Error}); moved to {Aside}, starting empty", ex.Message, aside);
            return new State();
        }
    }

    /// <summary>Writes the state file (whole, via a temporary file).</summary>
    public void Save()
    {
        DateTime now = DateTime.Now;
        state.Sessions.RemoveAll(s => s.RefreshExpires < now);
        state.Items = items.Values.OrderBy(i => i.Number.Length).ThenBy(i => i.Number, StringComparer.Ordinal).ToList();
        foreach (var (name, part) in parts)
            state.Parts[name] = JsonSerializer.SerializeToNode(part, part.GetType(), FileJson);
        string tmp = StateFile + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(state, FileJson));
        File.Move(tmp, StateFile, overwrite: true);
    }

    /// <summary>Extension point: a later part keeps its own state object under a name, saved in
    /// the same state file, e.g. <c>store.Part&lt;ShareState&gt;("shares")</c>. Use under the lock.</summary>
    public T Part<T>(string name) where T : class, new()
    {
        if (parts.TryGetValue(name, out var p)) return (T)p;
        T value = state.Parts.TryGetValue(name, out var node) && node != null
            ? node.Deserialize<T>(FileJson) ?? new T()
            : new T();
        parts[name] = value;
        return value;
    }

    public string NewNumber() => (state.NextNumber++).ToString();

    public string BlobPath(string blobKey) => Path.Combine(FilesDir, blobKey);

    // ---- lookups -----------------------------------------------------------------------------

    public IEnumerable<Item> All => items.Values;

    public Item? Get(string? number) => number != null && items.TryGetValue(number, out var it) ? it : null;

    /// <summary>The item if it exists and belongs to <paramref name="owner"/>.</summary>
    public Item? Get(string owner, string? number) => Get(number) is { } it && it.Owner == owner ? it : null;

    /// <summary>Parent number as the client sees it; a version reports its live file's parent.</summary>
    public string ParentNumberOf(Item it) =>
        it.VersionOf != null && Get(it.VersionOf) is { } live ? live.ParentNumber : it.ParentNumber;

    /// <summary>Visible in the drive: not a version, not in the recycle bin, nor inside a folder
    /// that is. A version counts as live when its file is.</summary>
    public bool IsLive(Item it)
    {
        if (it.VersionOf != null) return Get(it.VersionOf) is { } live && IsLive(live);
        for (Item? cur = it; cur != null; )
        {
            if (cur.Recycled) return false;
            if (cur.ParentNumber == "0") return true;
            cur = Get(cur.ParentNumber);
        }
        return false;   // parent missing
    }

    /// <summary>Ancestor folders from the top down, without the item itself.</summary>
    public List<Item> Ancestors(Item it)
    {
        var list = new List<Item>();
        string parent = ParentNumberOf(it);
        while (parent != "0" && Get(parent) is { } p && list.Count < 1000)
        {
            list.Insert(0, p);
            parent = p.ParentNumber;
        }
        return list;
    }

    /// <summary>"/12/34" for an item in folder 34 inside folder 12; "/" at the root.</summary>
    public string PathNumbers(Item it) => "/" + string.Join("/", Ancestors(it).Select(a => a.Number));

    /// <summary>"/A/B" likewise, with names; "/" at the root.</summary>
    public string PathNames(Item it) => "/" + string.Join("/", Ancestors(it).Select(a => a.FullName));

    /// <summary>Live children of a folder, or of the root of <paramref name="disk"/> when parent is "0".</summary>
    public IEnumerable<Item> Children(string owner, string disk, string parentNumber) =>
        items.Values.Where(i => i.Owner == owner && i.VersionOf == null && !i.Recycled && i.ParentNumber == parentNumber
                                && (parentNumber != "0" || i.DiskType == disk));

    /// <summary>Every live descendant, parents before their children.</summary>
    public List<Item> Descendants(string owner, string disk, string parentNumber)
    {
        var list = new List<Item>();
        foreach (var c in SortForList(Children(owner, disk, parentNumber)))
        {
            list.Add(c);
            if (c.IsFolder) list.AddRange(Descendants(owner, disk, c.Number));
        }
        return list;
    }

    /// <summary>Folders first, then by name.</summary>
    public static IEnumerable<Item> SortForList(IEnumerable<Item> list) =>
        list.OrderBy(i => i.IsFolder ? 0 : 1).ThenBy(i => i.FullName, StringComparer.OrdinalIgnoreCase);

    /// <summary>The items put in the recycle bin, newest first.</summary>
    public IEnumerable<Item> RecycleBin(string owner) =>
        items.Values.Where(i => i.Owner == owner && i.VersionOf == null && i.Recycled)
                    .OrderByDescending(i => i.RecycledAt);

    /// <summary>Old versions of a file, newest first.</summary>
    public List<Item> Versions(Item file) =>
        items.Values.Where(i => i.VersionOf == file.Number).OrderByDescending(i => i.Updated).ToList();

    public bool HasVersions(Item file) => !file.IsFolder && items.Values.Any(i => i.VersionOf == file.Number);

    /// <summary>The item, everything below it (recycled or not) and all their versions.</summary>
    public List<Item> Subtree(Item it)
    {
        var list = new List<Item> { it };
        for (int k = 0; k < list.Count; k++)
        {
            var cur = list[k];
            list.AddRange(items.Values.Where(i => i.VersionOf == cur.Number || (cur.IsFolder && i.VersionOf == null && i.ParentNumber == cur.Number)));
        }
        return list;
    }

    /// <summary>Bytes counted against the quota: every stored file of the user, versions and
    /// recycle bin included.</summary>
    public long UsedBytes(string owner) => items.Values.Where(i => i.Owner == owner && !i.IsFolder).Sum(i => i.Bytes);

    // ---- names -------------------------------------------------------------------------------

    /// <summary>Is there a live item called <paramref name="fullName"/> (any case) in that place?</summary>
    public bool NameTaken(string owner, string disk, string parentNumber, string fullName, Item? except = null) =>
        Children(owner, disk, parentNumber).Any(i => i != except && string.Equals(i.FullName, fullName, StringComparison.OrdinalIgnoreCase));

    /// <summary>The base name, or "base(1)", "base(2)"… so that base+ext is free in that place.</summary>
    public string UniqueName(string owner, string disk, string parentNumber, string baseName, string ext, Item? except = null)
    {
        string Full(string b) => ext == "" ? b : b + "." + ext;
        if (!NameTaken(owner, disk, parentNumber, Full(baseName), except)) return baseName;
        for (int n = 1; ; n++)
        {
            string candidate = $"{baseName}({n})";
            if (!NameTaken(owner, disk, parentNumber, Full(candidate), except)) return candidate;
        }
    }

    // ---- changes (call Save() afterwards) ----------------------------------------------------

    public Item AddFolder(string owner, string disk, string parentNumber, string name)
    {
        var now = DateTime.Now;
        var it = new Item { Number = NewNumber(), Owner = owner, ParentNumber = parentNumber, Type = "folder", Name = name, DiskType = disk, Created = now, Updated = now };
        items[it.Number] = it;
        return it;
    }

    /// <summary>For uploads (issue 4): puts a file named <paramref name="fileName"/> in that place.
    /// If a live file of that name is there already, its old content becomes a version (file/histories)
    /// and the file keeps its number; otherwise a new file is made.</summary>
    public Item AddFile(string owner, string disk, string parentNumber, string fileName, long bytes, string? hash, string? blobKey)
    {
        var now = DateTime.Now;
        var (name, ext) = Names.Split(fileName);
        var existing = Children(owner, disk, parentNumber)
            .FirstOrDefault(i => !i.IsFolder && string.Equals(i.FullName, fileName, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            var old = new Item
            {
                Number = NewNumber(), Owner = owner, ParentNumber = existing.ParentNumber, Type = "file",
                Name = existing.Name, Ext = existing.Ext, Bytes = existing.Bytes, DiskType = existing.DiskType,
                Created = existing.Created, Updated = existing.Updated, Hash = existing.Hash, BlobKey = existing.BlobKey,
                VersionOf = existing.Number, TranscodeStatus = existing.TranscodeStatus,
            };
            items[old.Number] = old;
            existing.Bytes = bytes;
            existing.Hash = hash;
            existing.BlobKey = blobKey;
            existing.Updated = now;
            return existing;
        }
        var it = new Item
        {
            Number = NewNumber(), Owner = owner, ParentNumber = parentNumber, Type = "file", Name = name, Ext = ext,
            Bytes = bytes, DiskType = disk, Created = now, Updated = now, Hash = hash, BlobKey = blobKey,
        };
        items[it.Number] = it;
        return it;
    }

    /// <summary>Copies a live item (deep for folders; a version copies as a plain file) into
    /// that place under the given base name. Copies share the bytes.</summary>
    public Item CopyTo(Item src, string disk, string parentNumber, string baseName)
    {
        var now = DateTime.Now;
        var copy = new Item
        {
            Number = NewNumber(), Owner = src.Owner, ParentNumber = parentNumber, Type = src.Type, Name = baseName, Ext = src.Ext,
            Bytes = src.Bytes, DiskType = disk, Created = now, Updated = src.IsFolder ? now : src.Updated,
            Hash = src.Hash, BlobKey = src.BlobKey, TranscodeStatus = src.TranscodeStatus,
        };
        items[copy.Number] = copy;
        if (src.IsFolder)
            foreach (var child in Children(src.Owner, src.DiskType, src.Number).ToList())
                CopyTo(child, disk, copy.Number, child.Name);
        return copy;
    }

    /// <summary>Sets the disk type of the item and everything under it (move between cloud and backup).</summary>
    public void SetDisk(Item it, string disk)
    {
        foreach (var i in Subtree(it)) i.DiskType = disk;
    }

    /// <summary>Removes the item for good, with everything under it and all versions, and frees
    /// bytes no other item uses.</summary>
    public void Remove(Item it)
    {
        var gone = Subtree(it);
        foreach (var i in gone) items.Remove(i.Number);
        ItemsRemoved?.Invoke(gone);
        foreach (var key in gone.Select(i => i.BlobKey).Where(k => k != null).Distinct())
        {
            if (items.Values.Any(i => i.BlobKey == key)) continue;
            try { File.Delete(BlobPath(key!)); }
            catch (IOException ex) { log.LogWarning("could not delete {Blob}: {Error}", key, ex.Message); }
        }
    }
}

/// <summary>Name rules and file kinds.</summary>
public static class Names
{
    static readonly char[] Forbidden = { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };

    /// <summary>The client's own rule: 1-100 characters, none of / \ : * ? " &lt; &gt; |, not starting with '.'.</summary>
    public static bool Valid(string? name) =>
        !string.IsNullOrWhiteSpace(name) && name.Length <= 100 && name.IndexOfAny(Forbidden) < 0 && name[0] != '.';

    public const string InvalidMessage = "名称格式有误：不能为空，长度为1-100个字符，不能含有 / \\ : * ? \" < > |，不能以 . 开头";

    /// <summary>"report.docx" → ("report", "docx"); "README" → ("README", "").</summary>
    public static (string Name, string Ext) Split(string fileName)
    {
        int dot = fileName.LastIndexOf('.');
        return dot > 0 && dot < fileName.Length - 1 ? (fileName[..dot], fileName[(dot + 1)..]) : (fileName, "");
    }

    static readonly Dictionary<string, string> Kinds = Build();

    static Dictionary<string, string> Build()
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        void Add(string kind, string exts) { foreach (var e in exts.Split(' ')) d[e] = kind; }
        Add("document", "doc docx xls xlsx ppt pptx pdf txt html htm wps rtf csv md odt ods odp xml json log");
        Add("image", "jpg jpeg png gif bmp webp psd ai svg ico tif tiff tga pcx eps");
        Add("music", "mp3 wav wma flac ape aac ogg m4a amr mid ra ac3");
        Add("video", "mp4 avi mov mkv flv wmv rmvb rm 3gp mpeg mpg m4v ts mts vob swf f4v webm");
        Add("other", "zip rar 7z tar gz gzip exe dll bat cmd iso bin dat bak tmp jar apk");
        return d;
    }

    /// <summary>document / image / video / music / other, from the extension.</summary>
    public static string FileType(string ext) => Kinds.TryGetValue(ext, out var k) ? k : "other";

    /// <summary>Is this a known extension (used to tell "a.pdf" from "v1.2" on rename)?</summary>
    public static bool KnownExt(string ext) => Kinds.ContainsKey(ext);
}
