using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>One user of accounts.json.</summary>
public sealed class Account
{
    [JsonPropertyName("user_number")] public string UserNumber { get; set; } = "";
    /// <summary>The login name (matched without regard to case).</summary>
    [JsonPropertyName("username")] public string Username { get; set; } = "";
    [JsonPropertyName("password")] public string Password { get; set; } = "";
    /// <summary>Display name.</summary>
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("email")] public string Email { get; set; } = "";
    [JsonPropertyName("gender")] public string Gender { get; set; } = "";
    [JsonPropertyName("avatar")] public string Avatar { get; set; } = "";
    /// <summary>total_space; null = the DefaultQuotaBytes setting.</summary>
    [JsonPropertyName("quota_bytes")] public long? QuotaBytes { get; set; }
    /// <summary>A disabled account can't log in, and its sessions get 4014.</summary>
    [JsonPropertyName("disabled")] public bool Disabled { get; set; }
}

/// <summary>One group of accounts.json; members are user numbers.</summary>
public sealed class Group
{
    [JsonPropertyName("group_number")] public string GroupNumber { get; set; } = "";
    [JsonPropertyName("group_name")] public string GroupName { get; set; } = "";
    [JsonPropertyName("members")] public List<string> Members { get; set; } = new();
}

/// <summary>Users and groups from the AccountsFile setting. The file is read again whenever it
/// changes, so accounts can be edited while the server runs.</summary>
public sealed class Accounts
{
    sealed class FileShape
    {
        [JsonPropertyName("users")] public List<Account> Users { get; set; } = new();
        [JsonPropertyName("groups")] public List<Group> Groups { get; set; } = new();
    }

    readonly string path;
    readonly ILogger<Accounts> log;
    readonly object sync = new();
    DateTime loadedStamp = DateTime.MinValue;
    FileShape data = new();

    public Accounts(ServerSettings settings, ILogger<Accounts> log)
    {
        path = settings.AccountsFile;
        this.log = log;
        Current();
    }

    FileShape Current()
    {
        lock (sync)
        {
            var stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            if (stamp != loadedStamp)
            {
                try
                {
                    data = File.Exists(path)
                        ? JsonSerializer.Deserialize<FileShape>(File.ReadAllText(path)) ?? new FileShape()
                        : new FileShape();
                    loadedStamp = stamp;
                    log.LogInformation("accounts: {Users} users, {Groups} groups", data.Users.Count, data.Groups.Count);
                }
                catch (Exception ex) when (ex is JsonException or IOException)
                {
                    log.LogError("accounts file {Path} unreadable, keeping the last good copy: {Error}", path, ex.Message);
                }
            }
            return data;
        }
    }

    public IReadOnlyList<Account> Users => Current().Users;
    public IReadOnlyList<Group> Groups => Current().Groups;

    public Account? ByNumber(string userNumber) => Users.FirstOrDefault(u => u.UserNumber == userNumber);

    public Account? ByLogin(string username) =>
        Users.FirstOrDefault(u => string.Equals(u.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));

    public IEnumerable<Group> GroupsOf(string userNumber) => Groups.Where(g => g.Members.Contains(userNumber));

    public Group? GroupByNumber(string groupNumber) => Groups.FirstOrDefault(g => g.GroupNumber == groupNumber);

    public long QuotaOf(Account a, ServerSettings settings) => a.QuotaBytes ?? settings.DefaultQuotaBytes;
}
