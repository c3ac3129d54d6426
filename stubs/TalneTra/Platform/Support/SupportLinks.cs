// Stand-in for the maker's TalneTra library: only the members Quaremex calls.
using System.Text.Json;
using TalneTra.Platform.Updates;

namespace TalneTra.Platform.Support;

/// <summary>Where a program's users ask for help: its support page, its Max group, its Telegram chat.</summary>
public sealed record SupportLinks(string Page, string Max, string Telegram)
{
    /// <summary>
    /// Reads <c>&lt;code&gt;.support.json</c> in the settings folder (fields page, max, telegram);
    /// a missing file or field gives the maker's default, which lives under the program's code on the site.
    /// </summary>
    public static SupportLinks ReadFrom(string directory, string code)
    {
        var site = new Uri(TalneTraSite.Address, code + "/").ToString();
        var defaults = new SupportLinks(site + "support", site + "max", site + "telegram");
        var path = Path.Combine(directory, code + ".support.json");
        if (!File.Exists(path)) return defaults;
        try
        {
            var read = JsonSerializer.Deserialize<SupportLinks?>(File.ReadAllText(path), Options);
            return new SupportLinks(read?.Page ?? defaults.Page, read?.Max ?? defaults.Max,
                read?.Telegram ?? defaults.Telegram);
        }
        catch (JsonException)
        {
            return defaults;
        }
    }

    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };
}
