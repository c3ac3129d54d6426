/*
 * Drives the main window's panels through MainWindowViewModel inside a headless window opened by
 * OpenWindow. Tests set view-model properties or execute commands, call Recalculate, then read
 * either the calculation result or the rendered controls. Dispatcher.UIThread.RunJobs flushes
 * queued UI work first, so the visual tree matches the model before it is searched. Dialogs raised
 * by commands are answered through Answer while the command's task is still pending.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Quaremex.App.Resources;
using Quaremex.App.ViewModels;
using Quaremex.Domain;
using Quaremex.IO.Export;
using Xunit;

namespace Quaremex.Tests;

/// <summary>The window's panels over the sample: catalogue, groups, scenarios, costing, summary, remarks, new project.</summary>
public sealed class PanelJobTests
{
    /// <summary>
    /// Single is used here, so each price passed in must belong to exactly one catalogue row of the
    /// sample.
    /// </summary>
    private static CatalogueRowViewModel Row(MainWindowViewModel model, decimal price)
        => model.Catalogue.Single(row => row.Item.Price == price);

    /// <summary>The texts the catalogue grid shows for one row.</summary>
    private static List<string?> Cells(OpenWindow open, CatalogueRowViewModel row)
    {
        // Pending jobs and a layout pass are needed before the grid's rows exist as visuals that
        // can be searched.
        Dispatcher.UIThread.RunJobs();
        open.Window.UpdateLayout();
        return open.Window.FindControl<DataGrid>("CatalogueGrid")!.GetVisualDescendants().OfType<DataGridRow>()
            .Single(candidate => candidate.DataContext == row)
            .GetVisualDescendants().OfType<TextBlock>().Select(text => text.Text).ToList();
    }

    /// <summary>Answers the open question dialog with the button of the given text.</summary>
    private static async Task Answer(OpenWindow open, Task asked, string button)
    {
        // The command's task must already be running so its dialog is open. It is awaited only
        // after the click, because it does not finish until the dialog is answered.
        Dispatcher.UIThread.RunJobs();
        var dialog = open.Window.OwnedWindows.Single();
        dialog.GetVisualDescendants().OfType<Button>().Single(candidate => Equals(candidate.Content, button))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await asked;
    }

    [AvaloniaFact]
    public async Task Catalogue_FiltersEditsDuplicatesAndAsksBeforeDeletingAUsedItem()
    {
        using var open = new OpenWindow();
        var model = open.Model;
        // Switches to the catalogue tab so its grid is laid out and Cells can read it.
        open.Window.GetVisualDescendants().OfType<TabControl>().First().SelectedIndex = 1;

        // Four catalogue rows match this filter text.
        model.CatalogueFilter = "40.0";
        Assert.Equal(4, model.Catalogue.Count);
        model.CatalogueFilter = string.Empty;

        var paint = Row(model, 400m);
        paint.Price = 500m;
        model.Recalculate();
        // 3000 at the new price of 500 means the paint is needed 6 times in total.
        Assert.Equal(3000m, model.Result.Summary.Single(line => line.Item == paint.Item).Amount);

        // The places column follows the structure while the catalogue is on screen.
        Assert.Contains("1", Cells(open, paint));
        // Deleting the paint's only usage leaves it with no places, which the grid shows as a
        // dash.
        model.DeleteStructureRowCommand.Execute(model.TreeRows.Single(row => row.Usage?.ItemId == paint.Item.Id));
        Assert.Contains("—", Cells(open, paint));

        var motor = Row(model, 32400m);
        model.DuplicateCatalogueRowCommand.Execute(motor);
        var copy = Assert.Single(model.Catalogue, row => row.Name == motor.Name + Strings.CopySuffix);
        // The copy gets the suffixed name but no code, no group and no places.
        Assert.Equal((string.Empty, null, 0), (copy.Item.Code, copy.Item.GroupId, copy.Places));

        var coupling = Row(model, 4300m);
        // Cancel leaves the item in the catalogue; Yes removes it together with every usage of it.
        await Answer(open, model.DeleteCatalogueRowCommand.ExecuteAsync(coupling), Strings.Cancel);
        Assert.Contains(coupling.Item, model.Project.Items);
        await Answer(open, model.DeleteCatalogueRowCommand.ExecuteAsync(coupling), Strings.Yes);
        Assert.DoesNotContain(coupling.Item, model.Project.Items);
        Assert.DoesNotContain(model.Project.Usages, usage => usage.ItemId == coupling.Item.Id);
    }

    [AvaloniaFact]
    public void Groups_CreateEditAndDelete_ChangeTheChosenVariant()
    {
        using var open = new OpenWindow();
        var model = open.Model;
        // The motor group is the one using the minimum-price rule, which chooses the 29800 motor.
        var motor = model.Groups.Single(view => view.Group.Rule == SubstitutionRule.MinimumPrice);
        decimal? Chosen() => model.Result.Rows.Single(row => row.Resolution?.Group == motor.Group).Item.Price;
        Assert.Equal(29800m, Chosen());

        motor.Rule = SubstitutionRule.Priority;
        model.Recalculate();
        // Under the priority rule, the 32400 motor wins.
        Assert.Equal(32400m, Chosen());

        model.SelectedGroup = motor;
        // A priority of -1 puts the 41200 motor first, so a lower number ranks higher.
        motor.Members.Single(member => member.Item.Price == 41200m).Priority = -1;
        model.Recalculate();
        Assert.Equal(41200m, Chosen());

        motor.Members.Single(member => member.Item.Price == 41200m).Factor = 2;
        motor.Members.Single(member => member.Item.Price == 29800m).IsBase = true;
        motor.Name = "Motors";
        model.Recalculate();
        // Factor 2 on the chosen member doubles its quantity: 10 pumps give 20 motors.
        Assert.Equal(20m, model.Result.Rows.Single(row => row.Resolution?.Group == motor.Group).TotalQuantity);
        // Marking one member as base clears the flag on the others.
        Assert.Equal(new[] { false, false, true }, motor.Members.Select(member => member.IsBase));
        Assert.Contains(model.Choices, choice => choice.Name == "Motors");

        model.SelectedCatalogueRow = Row(model, 4300m);
        // The new group's base item is the selected catalogue row.
        model.AddGroupCommand.Execute(null);
        var created = model.SelectedGroup!;
        Assert.Equal(model.SelectedCatalogueRow.Item.Id, created.Group.BaseItemId);
        model.SelectedCatalogueRow = Row(model, 400m);
        model.AddGroupMemberCommand.Execute(null);
        Assert.Equal(2, created.Members.Count);
        model.SelectedGroupMember = created.Members[1];
        model.RemoveGroupMemberCommand.Execute(null);
        Assert.Single(created.Members);
        // This removes the selected group, which is the one just created, and its base item loses
        // its group id.
        model.RemoveGroupCommand.Execute(null);
        Assert.Equal(2, model.Groups.Count);
        Assert.Null(Row(model, 4300m).Item.GroupId);
    }

    [AvaloniaFact]
    public void Scenarios_ChoiceShowsItsDifferenceAndANewScenarioKeepsIt()
    {
        using var open = new OpenWindow();
        var model = open.Model;
        // The motor choice is the only one with three variants.
        var motor = model.Choices.Single(choice => choice.Variants.Count == 3);
        motor.Selected = motor.Variants.Single(item => item.Price == 41200m);
        // The delta is measured from 32400, not from the cheapest motor: 41200 − 32400 = 8800, and
        // 8800 × 10 × 1.25 = 110000.
        model.Recalculate();
        // Against the base motor: 8 800 more on each of 10 pumps, with 25 % markup.
        Assert.Equal(110000m, model.Choices.Single(choice => choice.Group == motor.Group).Delta);

        var first = model.ActiveScenario!;
        // The new scenario becomes active and starts with the previous scenario's choices.
        model.AddScenarioCommand.Execute(null);
        Assert.Equal(2, model.Scenarios.Count);
        Assert.NotSame(first, model.ActiveScenario);
        Assert.Equal(41200m, model.Choices.Single(choice => choice.Group == motor.Group).Selected.Price);

        // The batch belongs to the active scenario, so switching back to the first scenario
        // restores a batch of 10.
        model.Batch = 20;
        model.Recalculate();
        Assert.Equal(20m, model.Result.Roots[0].TotalQuantity);
        model.ActiveScenario = first;
        model.Recalculate();
        Assert.Equal(10m, model.Result.Roots[0].TotalQuantity);
    }

    [AvaloniaFact]
    public void Costing_FieldsOfTheWindowDriveTheCostLinesAndStatistics()
    {
        using var open = new OpenWindow();
        var model = open.Model;
        // Fields are found by position among the window's numeric fields. As the results below
        // show, index 1 takes the labour rate, 2 the overhead percent and 3 the markup percent.
        var fields = open.Window.GetVisualDescendants().OfType<NumericUpDown>().ToList();
        fields[1].Value = 1000m;
        fields[2].Value = 10m;
        fields[3].Value = 0m;
        model.Recalculate();

        var cost = model.Result.Cost;
        // 148 labour hours at 1000 give 148000, and 10 % of that gives 14800 overhead; the markup
        // is zero.
        Assert.Equal((148000m, 14800m, 0m), (cost.LabourCost, cost.Overhead, cost.Markup));
        // The third cost line shows labour and the sixth the total cost, both formatted as money
        // in the project currency.
        Assert.Equal(ExportModel.Money(148000m, cost.Currency), model.CostLines[2].Value);
        Assert.Equal(ExportModel.Money(cost.Cost, cost.Currency), model.CostLines[5].Value);
        Assert.Contains(ExportModel.Money(cost.Price, cost.Currency), model.Statistics);
    }

    [AvaloniaFact]
    public void Summary_HasOneLinePerItem()
    {
        using var open = new OpenWindow();
        var model = open.Model;
        // The last tree row is the paint, needed 6 times in total; duplicating the row doubles
        // that.
        var paint = model.TreeRows.Last();
        model.DuplicateStructureRowCommand.Execute(paint);

        Assert.Equal(model.SummaryLines.Count, model.SummaryLines.Select(line => line.Code).Distinct().Count());
        var line = model.SummaryLines.Single(candidate => candidate.Name == paint.Item.Name);
        // The paint still has one summary line, with both places added together: quantity 12 shown
        // to three decimals, from 2 places.
        Assert.Equal((ExportModel.Format(12m, 3), 2), (line.Quantity, line.Places));
    }

    [AvaloniaFact]
    public void Remarks_ListTheProblemsAndTheStatusBarCountsThem()
    {
        using var open = new OpenWindow();
        var model = open.Model;
        var before = model.Problems.Count;
        // Gives another item the body's code 40.01, so two items now share a code.
        Row(model, 41000m).Code = "40.01";
        model.Recalculate();

        Assert.Equal(before + 1, model.Problems.Count);
        Assert.Contains(model.Problems, problem => problem.StartsWith("⚠") && problem.Contains("40.01"));
        // The status bar text updates through the dispatcher, so pending jobs run before it is
        // read.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(open.Window.GetVisualDescendants().OfType<TextBlock>(),
            text => text.Text == string.Format(Strings.RemarksCount, before + 1));
    }

    [AvaloniaFact]
    public void NewProject_ByKey_ThenTheSampleFromTheMenuCommand()
    {
        using var open = new OpenWindow();
        var model = open.Model;
        // Ctrl+N starts a new project holding a single root row, a single catalogue item and no
        // choices.
        open.Window.KeyPressQwerty(PhysicalKey.N, RawInputModifiers.Control);

        Assert.False(model.IsSampleProject);
        Assert.Single(model.TreeRows);
        Assert.Single(model.Catalogue);
        Assert.Empty(model.Choices);

        model.LoadSampleCommand.Execute(null);
        Assert.True(model.IsSampleProject);
        // The sample is rebuilt, so its catalogue matches a fresh SampleProject and its two groups
        // return.
        Assert.Equal(SampleProject.Create().Items.Count, model.Catalogue.Count);
        Assert.Equal(2, model.Groups.Count);
    }
}
