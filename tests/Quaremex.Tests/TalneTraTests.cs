/*
 * Tests the TalneTra updater, language menu and support links against an HTTP feed that the
 * fixture serves from a temporary folder on a loopback port. The constructor starts an
 * HttpListener, runs Serve in the background and points TalneTraSite.AddressVariable at that
 * address; Dispose clears the variable, closes the listener, which ends Serve, and deletes the
 * folder. Update tests first call Publish to write latest.json and a zip under root/site/quaremex,
 * then drive a ProgramUpdater built by Updater. The environment variable and the UI culture belong
 * to the whole process, so the collection turns off parallel runs.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using TalneTra;
using TalneTra.Platform.Support;
using TalneTra.Platform.Updates;
using Xunit;

namespace Quaremex.Tests;

/// <summary>Runs alone: it points TALNETRA_SITE at its own feed and switches the UI culture.</summary>
[CollectionDefinition(nameof(TalneTraTests), DisableParallelization = true)]
public sealed class TalneTraCollection;

/// <summary>The stand-in for the maker's library against a feed served from a temporary folder on 127.0.0.1.</summary>
[Collection(nameof(TalneTraTests))]
public sealed class TalneTraTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("talnetra").FullName;
    private readonly HttpListener listener = new();
    /// <summary>
    /// Each fixture gets its own port from FreePort; the trailing slash is needed because
    /// HttpListener prefixes must end with one.
    /// </summary>
    private readonly string site = $"http://127.0.0.1:{FreePort()}/";

    public TalneTraTests()
    {
        listener.Prefixes.Add(site);
        listener.Start();
        // The task is discarded on purpose; the loop stops once Dispose closes the listener.
        _ = Serve();
        // Both the updater's client and the default support page take their address from this
        // variable, as the support-links test checks against site.
        Environment.SetEnvironmentVariable(TalneTraSite.AddressVariable, site);
    }

    public void Dispose()
    {
        // Cleared first, so code run after this fixture no longer sees its address.
        Environment.SetEnvironmentVariable(TalneTraSite.AddressVariable, null);
        listener.Close();
        Directory.Delete(root, recursive: true);
    }

    /// <summary>
    /// The second case shows that versions compare by number per component: as strings, 1.9.0 would
    /// sort after 1.10.0.
    /// </summary>
    [Theory]
    [InlineData("1.2.0", "1.2.0", false)]
    [InlineData("1.10.0", "1.9.0", false)]
    [InlineData("1.9.0", "1.10.0", true)]
    public async Task Check_FindsOnlyANewerVersion(string running, string offered, bool found)
    {
        Publish(offered, Zip());

        var update = await Updater(running).Check();

        // Check returns null when the feed offers nothing newer, so the expected value is null
        // too.
        Assert.Equal(found ? offered : null, update?.Version);
    }

    /// <summary>
    /// A prerelease suffix such as -dev turns CanUpdate off, even with a release feed available.
    /// </summary>
    [Theory]
    [InlineData("1.2.0", true)]
    [InlineData("1.2.0-dev", false)]
    public void CanUpdate_FalseForADevelopmentVersion(string running, bool canUpdate) =>
        Assert.Equal(canUpdate, Updater(running).CanUpdate);

    [Fact]
    public async Task Install_DownloadsChecksAndUnpacksTheNewExecutable()
    {
        Publish("2.0.0", Zip());
        var updater = Updater("1.0.0");
        var progress = new LastProgress();

        // Check cannot return null here because 2.0.0 is newer than 1.0.0; Install returns the
        // path of the unpacked file, and a last progress report of 1 marks completion.
        var executable = await updater.Install((await updater.Check())!, progress);

        Assert.Equal("new build", File.ReadAllText(executable));
        Assert.Equal(1, progress.Last);
    }

    [Theory]
    [InlineData(true, UpdateError.TamperingDetected)]
    [InlineData(false, UpdateError.ArchiveUnreadable)]
    public async Task Install_RefusesABadPackage(bool wrongHash, UpdateError expected)
    {
        // The first case publishes a valid zip whose listed hash belongs to other bytes; the
        // second publishes bytes whose own hash matches but that are not a zip.
        if (wrongHash) Publish("2.0.0", Zip(), Convert.ToHexString(SHA256.HashData("other"u8)));
        else Publish("2.0.0", "not a zip"u8.ToArray());
        var updater = Updater("1.0.0");
        var update = (await updater.Check())!;

        // Install accepts a null progress reporter.
        var error = await Assert.ThrowsAsync<UpdateException>(() => updater.Install(update, null));

        Assert.Equal(expected, error.Error);
    }

    [Fact]
    public async Task Check_ClosedPort_IsUnreachable()
    {
        // A port just released by FreePort has no listener, so the connection is refused.
        using var web = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{FreePort()}/") };

        var error = await Assert.ThrowsAsync<UpdateException>(
            new ProgramUpdater("quaremex", "1.0.0", web, root).Check);

        Assert.Equal(UpdateError.Unreachable, error.Error);
    }

    [AvaloniaFact]
    public void LanguageMenu_SavesTheChoice_AppliedAtTheNextStart()
    {
        var changes = 0;
        // The callback counts how often a language choice is made; one click must run it exactly
        // once.
        var menu = LanguageMenu.Create(root, () => { changes++; return Task.CompletedTask; });
        menu.Items.OfType<MenuItem>().Single(item => (string?)item.Header == "Русский")
            .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Assert.Equal(1, changes);

        // ApplySaved changes the process-wide UI culture, so both values are saved and put back in
        // the finally block.
        var (current, byDefault) = (CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentUICulture);
        try
        {
            LanguageMenu.ApplySaved(root);
            // Reading a resource string proves the saved culture is now in effect.
            Assert.Equal("Язык", TalneTra.UI.Resources.Strings.Language);
        }
        finally
        {
            (CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentUICulture) = (current, byDefault);
        }
    }

    [Fact]
    public void SupportLinks_ReadFromTheFile_ElseTheDefaults()
    {
        // Read before the file exists, so every field keeps its default.
        var defaults = SupportLinks.ReadFrom(root, "quaremex");
        File.WriteAllText(Path.Combine(root, "quaremex.support.json"),
            """{ "page": "https://page.example/", "telegram": "https://chat.example/" }""");

        var read = SupportLinks.ReadFrom(root, "quaremex");

        Assert.Equal(site + "quaremex/support", defaults.Page);
        // Keys absent from the file, such as max, keep their defaults; the record compares by
        // value.
        Assert.Equal(new SupportLinks("https://page.example/", defaults.Max, "https://chat.example/"), read);
    }

    private ProgramUpdater Updater(string running) =>
        new("quaremex", running, TalneTraSite.CreateClient("Quaremex", running), Path.Combine(root, "updates"));

    internal void Publish(string version, byte[] zip, string? sha256 = null)
    {
        // This layout matches Serve, which maps a request path onto root/site.
        var folder = Directory.CreateDirectory(Path.Combine(root, "site", "quaremex")).FullName;
        File.WriteAllBytes(Path.Combine(folder, "quaremex.zip"), zip);
        // The $$ raw string keeps single braces as JSON text and interpolates only inside double
        // braces.
        File.WriteAllText(Path.Combine(folder, "latest.json"), $$"""
            { "version": "{{version}}", "zip": "quaremex.zip", "sha256": "{{sha256 ?? Convert.ToHexString(SHA256.HashData(zip))}}" }
            """);
    }

    internal static byte[] Zip()
    {
        using var stream = new MemoryStream();
        // The archive is disposed before ToArray so its central directory is written; the entry
        // name follows the platform's executable naming.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry(OperatingSystem.IsWindows() ? "Quaremex.exe" : "Quaremex").Open()))
            writer.Write("new build");
        return stream.ToArray();
    }

    /// <summary>Answers each request with the file under root/site, or 404, until the listener closes.</summary>
    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException) { return; }
            // The URL path is mapped below root/site; anything not found there gets a 404.
            var path = Path.Combine(root, "site", context.Request.Url!.AbsolutePath.TrimStart('/'));
            if (File.Exists(path))
            {
                var bytes = File.ReadAllBytes(path);
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
            }
            else context.Response.StatusCode = 404;
            // Closing the response sends it to the client and frees the connection.
            context.Response.Close();
        }
    }

    private static int FreePort()
    {
        // Port 0 asks the system for any free port, which is read back and then released.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Keeps only the most recent value, enough to check that progress ended at 1.
    /// </summary>
    private sealed class LastProgress : IProgress<double>
    {
        public double Last { get; private set; }
        public void Report(double value) => Last = value;
    }
}
