/*
 * Runs the file jobs through the main window's view model and real Avalonia windows in headless
 * mode: saving and opening projects, the session kept on close, pasting lines with Ctrl+V, the
 * table import wizard and the exports. Start builds a model over a settings folder inside the
 * test's temporary folder and calls Initialize before use. A TestShell stands in for dialogs: file
 * paths are taken from its Files queue in order, the wizard's answer comes from its Wizard
 * delegate, and revealed files are collected in Revealed.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using ClosedXML.Excel;
using Quaremex.App;
using Quaremex.App.Resources;
using Quaremex.App.Services;
using Quaremex.App.ViewModels;
using Quaremex.Domain;
using Quaremex.IO.Import;
using Quaremex.IO.Projects;
using Xunit;

namespace Quaremex.Tests;

/// <summary>The file jobs: open and save, the session, paste, the import wizard and the exports.</summary>
public sealed class FileJobTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("quaremex-files-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>The window's view model over a session of its own, its dialogs answered by a TestShell.</summary>
    private (MainWindowViewModel Model, TestShell Shell) Start()
    {
        var shell = new TestShell();
        // The session is kept inside the test folder, so runs never read or leave behind settings
        // elsewhere.
        var model = new MainWindowViewModel(shell, new SessionStore(Path.Combine(folder, "settings")));
        model.Initialize();
        return (model, shell);
    }

    [AvaloniaFact]
    public async Task SaveNewOpen_GivesTheProjectBack_AndAFailedSaveAsOrABrokenFileOnlyGivesAMessage()
    {
        var (model, shell) = Start();
        var names = model.Project.Items.Select(item => item.Name).ToList();
        var path = Path.Combine(folder, "pump.quaremex");
        shell.Files.Enqueue(path);
        await model.SaveProjectAsCommand.ExecuteAsync(null);
        model.Batch = 7;
        // The project knows its file now, so Save asks for none (the empty queue would throw).
        await model.SaveProjectCommand.ExecuteAsync(null);
        // A Save As that cannot write keeps the file the project had.
        shell.Files.Enqueue(Path.Combine(folder, "missing", "other.quaremex"));
        await model.SaveProjectAsCommand.ExecuteAsync(null);
        // The failed Save As must leave the earlier path in place.
        Assert.Equal(path, model.ProjectPath);
        model.NewProjectCommand.Execute(null);
        // A new project starts with one item, so the sample is gone before the reopen.
        Assert.Single(model.Project.Items);

        shell.Files.Enqueue(path);
        await model.OpenProjectCommand.ExecuteAsync(null);
        Assert.Equal(names, model.Project.Items.Select(item => item.Name));
        Assert.Equal(7, model.Project.ActiveScenario.Batch);
        Assert.Equal(path, model.ProjectPath);
        Assert.Contains("pump.quaremex", model.Title);

        var broken = Path.Combine(folder, "broken.quaremex");
        File.WriteAllText(broken, "{ \"format\": \"quaremex\", \"project\": ");
        var open = model.Project;
        shell.Files.Enqueue(broken);
        await model.OpenProjectCommand.ExecuteAsync(null);
        // A broken file leaves the very same project object loaded and only names the file in the
        // status.
        Assert.Same(open, model.Project);
        Assert.Contains("broken.quaremex", model.Status);
    }

    [AvaloniaFact]
    public void AnEditIsSavedOnClose_AndTheNextStartRestoresItAndSaysSo()
    {
        var store = new SessionStore(Path.Combine(folder, "settings"));
        // Update checking is off so the window makes no outside call.
        var first = new MainWindow(store, checkForUpdates: false);
        first.Show();
        // Closed at once, before the autosave countdown runs out.
        ((MainWindowViewModel)first.DataContext!).Batch = 7;
        first.Close();

        var second = new MainWindow(store, checkForUpdates: false);
        var restored = (MainWindowViewModel)second.DataContext!;
        // The second window reads the session the first one left on close: the edit is back, it no
        // longer counts as the sample, and the status says it was restored unsaved.
        Assert.Equal(7, restored.Project.ActiveScenario.Batch);
        Assert.False(restored.IsSampleProject);
        Assert.Equal(Strings.RestoredUnsaved, restored.Status);
        second.Close();
    }

    [AvaloniaTheory]
    [InlineData("Bolt M8 x 4\r\nWire 2.5 м", "Bolt M8 4 шт|Wire 2.5 м")]
    // Plain tab columns whose numbers could pass for a level column still become lines.
    [InlineData("Bolt M8\t4\nNut M8\t6\tшт\nWasher\t8\n", "Bolt M8 4 шт|Nut M8 6 шт|Washer 8 шт")]
    [InlineData("Code\tName\tQty\nS1\tScrew\t6\nS2\tSpring\t2", "Screw 6 шт|Spring 2 шт")]
    public async Task CtrlV_AddsThePastedRowsUnderTheSelectedRow(string text, string expected)
    {
        using var open = new OpenWindow();
        var project = open.Model.Project;
        // The target needs a usage, so it is not a root, and it needs children already, so new
        // ones are counted after the existing ones.
        var parent = open.Model.TreeRows.First(row => row.Usage is not null && project.ChildrenOf(row.Item.Id).Any());
        var before = project.ChildrenOf(parent.Item.Id).Count();
        open.Model.SelectedRow = parent;
        await open.Window.Clipboard!.SetTextAsync(text);
        open.Grid.Focus();

        open.Window.KeyPressQwerty(PhysicalKey.V, RawInputModifiers.Control);
        // The key press is handled through the dispatcher, so its queued work has to run before
        // the project is read.
        Dispatcher.UIThread.RunJobs();

        var added = project.ChildrenOf(parent.Item.Id).Skip(before).Select(usage =>
            $"{project.FindItem(usage.ItemId)!.Name} {usage.Quantity.ToString(CultureInfo.InvariantCulture)} {usage.Unit}");
        // A missing unit becomes шт, and a header row is skipped with the name column taken over
        // the code.
        Assert.Equal(expected.Split('|'), added);
    }

    [AvaloniaFact]
    public async Task Wizard_ShowsWhatItFound_ImportGivesAChoiceThatImports_CancelGivesNone()
    {
        var path = Path.Combine(folder, "frame.xlsx");
        using (var book = new XLWorkbook())
        {
            book.AddWorksheet("Notes").Cell(1, 1).Value = "The parts are on the next sheet";
            var parts = book.AddWorksheet("Parts");
            string[][] rows = [["Pos", "Name", "Qty", "Unit", "Mass"], ["1", "Frame", "1", "шт", "10"],
                ["1.1", "Tube", "2.5", "м", "3"], ["1.2", "Bolt", "4", "шт", "0.1"], ["2", "Cover", "1", "шт", "2"]];
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    parts.Cell(r + 1, c + 1).Value = rows[r][c];
            book.SaveAs(path);
        }

        var sheets = TableReader.Read(path);
        var owner = new Window();
        owner.Show();
        var wizard = new ImportWindow("frame.xlsx", sheets);
        var view = (ImportWizardViewModel)wizard.DataContext!;
        view.SelectedSheet = sheets[1];
        // On the parts sheet the wizard finds the header on row 0, reads the Pos column as outline
        // numbers, and rates that with medium confidence.
        Assert.Equal((0, HierarchyMode.OutlineNumber, Strings.ConfidenceMedium), (view.HeaderRow, view.Mode, view.ConfidenceText));
        // The preview indents three spaces a level under the file's root: Tube is on level 2.
        Assert.Contains(view.Preview, line => line.StartsWith("      Tube — "));
        view.Mode = HierarchyMode.Flat;
        Assert.Contains(view.Preview, line => line.StartsWith("   Tube — "));
        view.Mode = HierarchyMode.OutlineNumber;
        view.Mappings.Single(row => row.Header == "Mass").Field = ImportField.Custom;

        // ShowDialog returns a task that completes only when the window closes, so the click comes
        // before the await.
        var shown = wizard.ShowDialog<ImportChoice?>(owner);
        Click(wizard, Strings.ImportAction);
        var choice = await shown;
        Assert.NotNull(choice);

        var (model, shell) = Start();
        shell.Files.Enqueue(path);
        // The choice from the dialog is replayed through the shell, so the model imports without
        // opening a window.
        shell.Wizard = _ => choice;
        await model.ImportTableCommand.ExecuteAsync(null);
        var frame = model.Project.Items.Single(item => item.Name == "Frame");
        Assert.Equal(["Tube", "Bolt"], model.Project.ChildrenOf(frame.Id).Select(usage => model.Project.FindItem(usage.ItemId)!.Name));
        Assert.Contains(model.ColumnList, column => column.Name == "Mass");

        var again = new ImportWindow("frame.xlsx", sheets);
        var cancelled = again.ShowDialog<ImportChoice?>(owner);
        Click(again, Strings.Cancel);
        Assert.Null(await cancelled);
        owner.Close();
    }

    /// <summary>
    /// Raises the click directly on the single button with that caption; Single throws if none or
    /// more than one matches.
    /// </summary>
    private static void Click(Window window, string caption) =>
        window.GetLogicalDescendants().OfType<Button>().Single(button => Equals(button.Content, caption))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaTheory]
    [InlineData("excel", "pump.xlsx")]
    [InlineData("pdf", "pump.pdf")]
    [InlineData("structure", "pump.csv")]
    [InlineData("summary", "pump.csv")]
    public async Task EachExportWritesItsFileWithTheCustomColumnAndRevealsIt(string export, string name)
    {
        var (model, shell) = Start();
        model.Project.Columns.Add(new Quaremex.Domain.ColumnDefinition { Key = "mass", Name = "Mass", Aggregate = Aggregation.Rollup });
        // Recalculate after adding the column so the exports see it in the result.
        model.Recalculate();
        var path = Path.Combine(folder, name);
        shell.Files.Enqueue(path);

        await (export switch
        {
            "excel" => model.ExportExcelCommand,
            "pdf" => model.ExportPdfCommand,
            "structure" => model.ExportCsvCommand,
            _ => model.ExportSummaryCommand,
        }).ExecuteAsync(null);

        Assert.Equal([path], shell.Revealed);
        // The PDF is checked by its header; the CSV header has to end in ";Mass", so its separator
        // is a semicolon.
        if (export == "pdf")
            Assert.StartsWith("%PDF", File.ReadAllText(path));
        else if (export == "excel")
        {
            using var book = new XLWorkbook(path);
            // Structure, summary and items are tables of rows; costing and substitutes are not.
            foreach (var sheet in new[] { 1, 2, 5 })
                Assert.Contains("Mass", book.Worksheet(sheet).Row(1).CellsUsed().Select(cell => cell.GetString()));
        }
        else
            Assert.EndsWith(";Mass", File.ReadLines(path).First());
    }
}
