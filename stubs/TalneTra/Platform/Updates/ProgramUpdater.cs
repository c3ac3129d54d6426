// Stand-in for the maker's TalneTra library: only the members Quaremex calls.
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;

namespace TalneTra.Platform.Updates;

/// <summary>A newer version named by the feed: its number, its zip and the zip's SHA-256.</summary>
public sealed record AvailableUpdate(string Version, Uri Package, string Sha256);

/// <summary>Why an update could not be checked or installed.</summary>
public enum UpdateError
{
    /// <summary>The site did not answer.</summary>
    Unreachable,
    /// <summary>The site answered with an error or with a feed that cannot be read.</summary>
    FeedUnreadable,
    /// <summary>The downloaded zip's SHA-256 differs from the feed's.</summary>
    TamperingDetected,
    /// <summary>The zip cannot be unpacked or holds no executable of the program.</summary>
    ArchiveUnreadable,
    /// <summary>The updates folder cannot be written.</summary>
    WriteFailed,
}

public sealed class UpdateException(UpdateError error, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public UpdateError Error { get; } = error;
}

/// <summary>
/// Updates a program from the site's static feed <c>&lt;site&gt;/&lt;product&gt;/latest.json</c>:
/// <c>{"version": "1.2.0", "zip": "quaremex-1.2.0.zip", "sha256": "…"}</c>, the zip relative to the feed.
/// </summary>
public sealed class ProgramUpdater(string product, string currentVersion, HttpClient web, string updatesDirectory)
{
    /// <summary>The updater for the running program, its version read from the entry assembly.</summary>
    public static ProgramUpdater ForThisProgram(string product, HttpClient web, string updatesDirectory) =>
        new(product, Assembly.GetEntryAssembly()?
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion.Split('+')[0] ?? "0.0.0-dev", web, updatesDirectory);

    /// <summary>False for a development version, one with a pre-release suffix such as 1.0.0-dev.</summary>
    public bool CanUpdate => !currentVersion.Contains('-') && Version.TryParse(currentVersion, out _);

    /// <summary>The feed's version when it is newer than the running one, else null.</summary>
    public async Task<AvailableUpdate?> Check()
    {
        var feed = new Uri(web.BaseAddress ?? TalneTraSite.Address, product + "/latest.json");
        using var response = await Send(feed);
        Latest? latest;
        try
        {
            latest = JsonSerializer.Deserialize<Latest>(await response.Content.ReadAsStringAsync(), Options);
        }
        catch (JsonException ex)
        {
            throw new UpdateException(UpdateError.FeedUnreadable, $"{feed}: {ex.Message}", ex);
        }
        if (latest is not { Version: not null, Zip: not null, Sha256: not null }
            || !Version.TryParse(latest.Version, out var offered))
            throw new UpdateException(UpdateError.FeedUnreadable, $"{feed} names no version, zip and SHA-256.");
        return offered > Numbers(currentVersion)
            ? new AvailableUpdate(latest.Version, new Uri(feed, latest.Zip), latest.Sha256)
            : null;
    }

    /// <summary>
    /// Downloads the zip reporting the share done (0 to 1), checks its SHA-256, unpacks it into
    /// <c>&lt;updates&gt;/&lt;version&gt;</c> and returns the program's executable there.
    /// </summary>
    public async Task<string> Install(AvailableUpdate update, IProgress<double>? progress = null)
    {
        var folder = Path.Combine(updatesDirectory, update.Version);
        var zip = folder + ".zip";
        using (var response = await Send(update.Package))
        {
            try
            {
                Directory.CreateDirectory(updatesDirectory);
                await using var file = File.Create(zip);
                await using var source = await response.Content.ReadAsStreamAsync();
                var total = response.Content.Headers.ContentLength;
                var buffer = new byte[81920];
                long done = 0;
                for (int read; (read = await source.ReadAsync(buffer)) > 0;)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read));
                    done += read;
                    if (total > 0) progress?.Report((double)done / total.Value);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or HttpIOException)
            {
                throw new UpdateException(UpdateError.Unreachable, ex.Message, ex);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                throw new UpdateException(UpdateError.WriteFailed, ex.Message, ex);
            }
        }
        progress?.Report(1);

        string hash;
        await using (var file = File.OpenRead(zip))
            hash = Convert.ToHexString(await SHA256.HashDataAsync(file));
        if (!hash.Equals(update.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            File.Delete(zip);
            throw new UpdateException(UpdateError.TamperingDetected,
                $"{update.Package}: SHA-256 {hash} differs from the feed's {update.Sha256}.");
        }

        try
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true);
            ZipFile.ExtractToDirectory(zip, folder);
        }
        catch (InvalidDataException ex)
        {
            throw new UpdateException(UpdateError.ArchiveUnreadable, $"{update.Package}: {ex.Message}", ex);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new UpdateException(UpdateError.WriteFailed, ex.Message, ex);
        }
        finally
        {
            File.Delete(zip);
        }

        var name = OperatingSystem.IsWindows() ? product + ".exe" : product;
        var executable = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .FirstOrDefault(path => Path.GetFileName(path).Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? throw new UpdateException(UpdateError.ArchiveUnreadable, $"{update.Package} holds no {name}.");
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(executable, File.GetUnixFileMode(executable)
                | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
        return executable;
    }

    /// <summary>Starts the installed executable in its own folder.</summary>
    public static void Start(string executable) =>
        Process.Start(new ProcessStartInfo(executable)
        {
            WorkingDirectory = Path.GetDirectoryName(executable) ?? "",
            UseShellExecute = false,
        });

    private async Task<HttpResponseMessage> Send(Uri address)
    {
        HttpResponseMessage response;
        try
        {
            response = await web.GetAsync(address, HttpCompletionOption.ResponseHeadersRead);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            throw new UpdateException(UpdateError.Unreachable, $"{address}: {ex.Message}", ex);
        }
        if (response.IsSuccessStatusCode) return response;
        response.Dispose();
        throw new UpdateException(UpdateError.FeedUnreadable, $"{address}: {(int)response.StatusCode} {response.ReasonPhrase}");
    }

    /// <summary>The numbers of a version, without its pre-release suffix.</summary>
    private static Version Numbers(string version) =>
        Version.TryParse(version.Split('-')[0], out var parsed) ? parsed : new Version(0, 0);

    private sealed record Latest(string? Version, string? Zip, string? Sha256);

    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };
}
