/*
 * Checks that project files and the saved session restore a BomProject completely. It compares the
 * System.Text.Json serialization of the saved object with that of the loaded one, so any property
 * that is lost or changed shows up as a difference. It also covers built-in names, which are
 * stored in neutral wording and shown in the current UI language, and the refusal of malformed
 * files. Each instance works in its own temporary folder, deleted in Dispose.
 */
using System.Globalization;
using System.Text.Json;
using Quaremex.Domain;
using Quaremex.IO.Projects;
using Xunit;

namespace Quaremex.Tests;

public sealed class ProjectFileTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("quaremex-project").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// xUnit's per-test token, passed to every file operation.
    /// </summary>
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    // Every public property, computed ones included, with the serializer's defaults.
    private static string Json(BomProject project) => JsonSerializer.Serialize(project);

    [Fact]
    public async Task ChangedSampleKeepsEveryField()
    {
        // Every optional field below gets a non-default value, so the round trip has something to
        // lose.
        var project = SampleProject.Create();
        project.Costing = new CostingSettings
        {
            Currency = "€", LabourRate = 1200m, OverheadPercent = 30m,
            OverheadBase = OverheadBase.LabourOnly, MarkupPercent = 12.5m
        };
        project.Columns.Add(new ColumnDefinition
        {
            Key = "mass", Name = "Масса", Unit = "кг", Precision = 3, Aggregate = Aggregation.Rollup,
            Formula = "massEach * QTY_TOTAL", EmptyAsZero = true, ShowInSummary = false
        });
        var item = project.Items[4];
        item.Values["massEach"] = 2.5m;
        item.Texts["grade"] = "СЧ20";
        item.LabourRate = 900m;
        item.Note = "литьё";
        item.SourceId = "row 4";
        item.StockLength = 6m;
        item.CutFromStock = true;
        var usage = project.Usages[1];
        usage.SetupQuantity = 2m;
        usage.Position = "3";
        usage.RefDes = "R1";
        usage.Note = "n";
        usage.IsPhantom = usage.IsOptional = usage.ExcludeFromCost = true;
        usage.LocalSubstitutes.Add(item.Id);
        var group = project.Groups[1];
        group.Note = "g";
        group.Members[1].Direction = SubstitutionDirection.ReplacesBaseOnly;
        group.Members[1].Factor = 1.5m;
        var scenario = new Scenario { Name = "Экспорт", Batch = 250m };
        scenario.GroupChoices[group.Id] = group.Members[2].ItemId;
        scenario.UsageChoices[usage.Id] = item.Id;
        scenario.EnabledOptionalUsages.Add(usage.Id);
        project.Scenarios.Add(scenario);
        project.ActiveScenarioId = scenario.Id;
        project.PinnedRoots.Add(item.Id);

        var path = Path.Combine(folder, "pump.quaremex");
        await ProjectFile.SaveAsync(project, path, "Pump, rev. B", Token);
        var loaded = await ProjectFile.LoadAsync(path, Token);

        // The non-Latin text appears literally in the file, not as escaped code points.
        Assert.Contains("\"СЧ20\"", await File.ReadAllTextAsync(path, Token));
        // The name passed to SaveAsync is the one loaded back, so the expected project is renamed
        // to match before comparing.
        project.Name = "Pump, rev. B";
        Assert.Equal(Json(project), Json(loaded));
    }

    [Fact]
    public async Task BuiltInNamesFollowTheLanguageAndTypedNamesDoNot()
    {
        var path = Path.Combine(folder, "ru.quaremex");
        // The UI culture set here decides the language of built-in names in the project below.
        CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
        var project = new BomProject();
        project.Scenarios.Add(new Scenario { Name = "Серия" });
        project.Columns[0].Name = "Цена закупки";
        await ProjectFile.SaveAsync(project, path, null, Token);
        // After saving, the default scenario carries its Russian built-in name, while the file
        // holds the neutral English name of the built-in amount column.
        Assert.Equal("Базовый", project.Scenarios[0].Name);
        Assert.Contains("\"Amount\"", await File.ReadAllTextAsync(path, Token));

        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        var loaded = await ProjectFile.LoadAsync(path, Token);

        Assert.Equal(["Base", "Серия"], loaded.Scenarios.Select(scenario => scenario.Name));
        // Built-in names come back in English, while the renamed first column and the typed
        // scenario keep the text they were given.
        Assert.Equal(["Цена закупки", "Amount", "Time", "Labour"], loaded.Columns.Select(column => column.Name));

        // And back: the neutral wording in the file is shown in Russian again.
        CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
        loaded = await ProjectFile.LoadAsync(path, Token);
        Assert.Equal(["Базовый", "Серия"], loaded.Scenarios.Select(scenario => scenario.Name));
        Assert.Equal("Сумма", loaded.Columns[1].Name);
    }

    [Theory]
    [InlineData("""{"format":"quaremex","project":{"items":[""")]
    [InlineData("""{"format":"quaremex","project":{"items":null}}""")]
    [InlineData("""{"name":"package","version":"1.0.0"}""")]
    public async Task BrokenFileIsRefused(string text)
    {
        var path = Path.Combine(folder, "broken.quaremex");
        await File.WriteAllTextAsync(path, text, Token);

        // Truncated JSON, a null item list and a file of another format are each refused, with the
        // file name in the message.
        var error = await Assert.ThrowsAsync<ProjectFormatException>(() => ProjectFile.LoadAsync(path, Token));
        Assert.Contains("broken.quaremex", error.Message);
    }

    [Fact]
    public void SessionIsSavedAndRestored()
    {
        var store = new SessionStore(Path.Combine(folder, "settings"));
        // With no session file yet, TryLoad returns null rather than failing.
        Assert.Null(store.TryLoad());

        var project = SampleProject.Create();
        var path = Path.Combine(folder, "pump.quaremex");
        store.Save(new SessionState { Project = project, ProjectPath = path, IsSample = true });
        var state = store.TryLoad();

        Assert.NotNull(state);
        Assert.Equal(Json(project), Json(state.Project));
        Assert.Equal(path, state.ProjectPath);
        Assert.True(state.IsSample);

        // The store's folder holds exactly one file. Overwriting it with truncated JSON makes
        // TryLoad return null instead of throwing.
        File.WriteAllText(Directory.GetFiles(store.Directory).Single(), "{\"project\":");
        Assert.Null(store.TryLoad());
    }
}
