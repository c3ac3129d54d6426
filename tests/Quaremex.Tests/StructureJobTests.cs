/*
 * Exercises the structure tab of the real window over the sample pump, through the routes a user
 * takes. Rows are read from the tree grid's ItemsSource, and selection and focus are set on the
 * grid so key gestures reach it. Cells are edited with the grid's begin-and-commit cycle, and row
 * buttons are pressed through their automation peers. After most actions the dispatcher's jobs
 * run, so the view reflects the change before the assertions.
 */
using System.Globalization;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Quaremex.App.Resources;
using Quaremex.App.ViewModels;
using Quaremex.Domain;
using Xunit;
using ColumnDefinition = Quaremex.Domain.ColumnDefinition;

namespace Quaremex.Tests;

/// <summary>The structure tab's jobs, run in the real window over the sample pump.</summary>
public sealed class StructureJobTests
{
    /// <summary>
    /// The grid's source holds only the visible rows, in display order, so collapsing a row removes
    /// its descendants from this list.
    /// </summary>
    private static List<TreeRowViewModel> Rows(OpenWindow open) => open.Grid.ItemsSource!.Cast<TreeRowViewModel>().ToList();

    /// <summary>
    /// Returns the first match in display order; duplicated rows share a code, so this is the one
    /// higher up.
    /// </summary>
    private static TreeRowViewModel Row(OpenWindow open, string code) => Rows(open).First(row => row.Code == code);

    /// <summary>The row below the one with the given code, its first child when it has one.</summary>
    private static TreeRowViewModel Below(OpenWindow open, string code) => Rows(open)[Rows(open).IndexOf(Row(open, code)) + 1];

    private static void Select(OpenWindow open, TreeRowViewModel row)
    {
        // Focus puts the grid in the route of keyboard gestures, and running jobs lets the model's
        // selection follow the grid.
        open.Grid.SelectedItem = row;
        open.Grid.Focus();
        Dispatcher.UIThread.RunJobs();
    }

    private static void Key(OpenWindow open, PhysicalKey key, RawInputModifiers modifiers)
    {
        // Both press and release are sent, then queued work runs so the command's effect is
        // visible.
        open.Window.KeyPressQwerty(key, modifiers);
        open.Window.KeyReleaseQwerty(key, modifiers);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Clicks the row's duplicate (0) or delete (1) button, as an accessibility client does.</summary>
    private static void ClickRowButton(OpenWindow open, TreeRowViewModel row, int index)
    {
        // Scrolling to the last column realises the row's action buttons as visuals. The button is
        // then invoked through its automation peer instead of a pointer click.
        open.Grid.ScrollIntoView(row, open.Grid.Columns[^1]);
        open.Window.UpdateLayout();
        var button = open.Grid.GetVisualDescendants().OfType<TalneTra.UI.Controls.RowActions>()
            .First(actions => actions.Item == row).GetVisualDescendants().OfType<Button>().ElementAt(index);
        ((IInvokeProvider)ControlAutomationPeer.CreatePeerForElement(button)).Invoke();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Edits one cell of the selected row the way the grid does: begin, type, commit.</summary>
    private static void EditCell(OpenWindow open, string header, Action<Control> edit)
    {
        // The column is found by its header text, which the tests pass from Strings.
        open.Grid.CurrentColumn = open.Grid.Columns.First(column => Equals(column.Header, header));
        Assert.True(open.Grid.BeginEdit());
        Dispatcher.UIThread.RunJobs();
        // The editor exists only after jobs run; it is the text box or combo box bound to the
        // selected row.
        var editor = open.Grid.GetVisualDescendants().OfType<Control>()
            .First(control => control is TextBox or ComboBox && control.DataContext == open.Grid.SelectedItem);
        edit(editor);
        Assert.True(open.Grid.CommitEdit());
        // Recalculate runs after the commit so the results reflect the edit.
        open.Model.Recalculate();
    }

    /// <summary>
    /// Formats with up to three decimals in the current culture, as the grid shows them: 1.85 ×
    /// 1.08 × 2 × 10 gives 39.96.
    /// </summary>
    private static string Number(decimal value) => value.ToString("0.###", CultureInfo.CurrentCulture);

    [AvaloniaFact]
    public void Tree_CollapsesKeepingSelection_RollsUpValues_AndMarksSubstitutesAndCycles()
    {
        using var open = new OpenWindow();
        var count = Rows(open).Count;
        var bracket = Row(open, "40.02");
        // Sheet: 1.85 kg with 8 % scrap, twice per pump, for a batch of 10.
        Assert.Equal(Number(1.85m * 1.08m * 2 * 10), Below(open, "40.02").RequiredText);
        // Labour rolls up: machining 12.4 h x 10 in the body, plus welding 1.2 x 2 x 10 in the bracket.
        Assert.Equal("124", Row(open, "40.01").Cells[ColumnDefinition.LabourKey]);
        Assert.Equal("148", Rows(open)[0].Cells[ColumnDefinition.LabourKey]);
        Assert.Contains(open.Grid.Columns, column => Equals(column.Tag, ColumnDefinition.AmountKey));
        // At least one row stands for a substitute and describes it.
        Assert.Contains(Rows(open), row => row.Marker == "⇄" && row.SubstitutionText.Length > 0);

        Select(open, bracket);
        // Collapsing the body hides its three descendant rows. The bracket is a sibling outside it
        // and stays selected in both the model and the grid.
        Row(open, "40.01").IsExpanded = false;
        Assert.Equal(count - 3, Rows(open).Count);
        Assert.Same(bracket, open.Model.SelectedRow);
        Assert.Same(bracket, open.Grid.SelectedItem);
        Row(open, "40.01").IsExpanded = true;
        Assert.Equal(count, Rows(open).Count);

        var body = Row(open, "40.01");
        // Putting the top item under the body makes the body contain its own ancestor, so a row is
        // marked as a cycle.
        open.Model.Project.Usages.Add(new Usage { ParentId = body.Item.Id, ItemId = Rows(open)[0].Item.Id, Order = 9 });
        open.Model.Recalculate();
        Assert.Contains(Rows(open), row => row.Marker == "⟳");
    }

    [AvaloniaFact]
    public async Task Breakdown_OfTheSelectedRow_IsCopiedToTheClipboard()
    {
        using var open = new OpenWindow();
        var sheet = Below(open, "40.02");
        Select(open, sheet);
        // The explanation mentions the 8 % scrap, and its last line holds the required quantity.
        Assert.Contains("8", sheet.QuantityExplanation);
        Assert.Contains(sheet.RequiredText, sheet.QuantityExplanation.Split(Environment.NewLine)[^1]);

        await open.Model.CopyQuantityExplanationCommand.ExecuteAsync(null);
        Assert.Equal(sheet.QuantityExplanation, await open.Window.Clipboard!.TryGetTextAsync());
        Assert.Equal(Strings.BreakdownCopied, open.Model.Status);
    }

    [AvaloniaFact]
    public void WhereUsed_ListsThePlacesOfTheSelectedRow_AndFollowsItsVariant()
    {
        using var open = new OpenWindow();
        Select(open, Row(open, "40.01.1"));
        Assert.Contains("40.01.1", open.Model.WhereUsedTitle);
        // Part 40.01.1 is used in exactly one place, under the body 40.01.
        var place = Assert.Single(open.Model.WhereUsed);
        Assert.Contains("40.01", place);

        // The row below 40.03 is a motor with variants; picking another variant retitles the
        // where-used list to that variant.
        var motor = Below(open, "40.03");
        Select(open, motor);
        var other = motor.Variants.First(variant => variant != motor.Item);
        motor.SelectedVariant = other;
        open.Model.Recalculate();
        Assert.Contains(other.Display, open.Model.WhereUsedTitle);
    }

    [AvaloniaFact]
    public void Edit_QuantityScrapMultipleNameAndPosition_Recalculates()
    {
        using var open = new OpenWindow();
        var sheet = Below(open, "40.02");
        var price = open.Model.Result.Cost.Price;
        Select(open, sheet);

        EditCell(open, Strings.QuantityShort, editor => ((TextBox)editor).Text = "3");
        // 3 × 1.08 × 2 × 10 = 64.8, and the larger quantity raises the price.
        Assert.Equal(Number(3m * 1.08m * 2 * 10), sheet.RequiredText);
        Assert.True(open.Model.Result.Cost.Price > price);

        EditCell(open, Strings.ScrapPercent, editor => ((TextBox)editor).Text = "0");
        EditCell(open, Strings.Multiple, editor => ((TextBox)editor).Text = "25");
        // Without scrap the total is 3 × 2 × 10 = 60, rounded up to the next multiple of 25, which
        // is 75.
        Assert.Equal("75", sheet.RequiredText);
        EditCell(open, Strings.Position, editor => ((TextBox)editor).Text = "P7");
        Assert.Equal("P7", sheet.Usage!.Position);
        // The unit is stored on the usage, while the name goes to the specified item.
        EditCell(open, Strings.UnitShort, editor => ((ComboBox)editor).SelectedItem = "г");
        Assert.Equal("г", sheet.Usage.Unit);
        EditCell(open, Strings.Name, editor => ((TextBox)editor).Text = "Plate");
        Assert.Equal("Plate", sheet.Specified.Name);
    }

    [AvaloniaFact]
    public void Variant_ChosenForOneRow_ReplacesItsItem()
    {
        using var open = new OpenWindow();
        // The bolt row is the one with variants and a rounding multiple of 100.
        var bolt = Rows(open).First(row => row.HasVariants && row.Usage!.RoundingMultiple == 100);
        var price = open.Model.Result.Cost.Price;
        Select(open, bolt);
        var other = bolt.Variants.First(variant => variant != bolt.Item);

        EditCell(open, Strings.Variant, editor => ((ComboBox)editor).SelectedItem = other);
        Assert.Same(other, bolt.Item);
        Assert.Equal("⇄", bolt.Marker);
        // The choice is kept per usage, keyed by its id, in the active scenario.
        Assert.Equal(other.Id, open.Model.Project.ActiveScenario.UsageChoices[bolt.Usage!.Id]);
        Assert.NotEqual(price, open.Model.Result.Cost.Price);
    }

    [AvaloniaFact]
    public void Add_BesideAndBeneath_OpensTheNewRowForEditing()
    {
        using var open = new OpenWindow();
        Select(open, Row(open, "40.01.1"));
        // Ctrl+Insert adds a new item at the selected row's level, selects it and opens its name
        // for typing.
        Key(open, PhysicalKey.Insert, RawInputModifiers.Control);
        var beside = open.Model.SelectedRow!;
        Assert.Equal(Strings.NewItem, beside.Name);
        Assert.Equal(2, beside.Level);
        Assert.Same(beside, open.Grid.SelectedItem);
        Assert.IsType<TextBox>(open.Window.FocusManager!.GetFocusedElement());

        // Cancels the open edit before another row is selected.
        open.Grid.CancelEdit();
        Select(open, Row(open, "40.02"));
        // Ctrl+Shift+Insert adds a row beneath 40.02, after the three rows already shown under it,
        // so 40.02 sits four rows above the new one.
        Key(open, PhysicalKey.Insert, RawInputModifiers.Control | RawInputModifiers.Shift);
        Assert.Equal(2, open.Model.SelectedRow!.Level);
        Assert.Equal("40.02", Rows(open)[Rows(open).IndexOf(open.Model.SelectedRow) - 4].Code);
    }

    [AvaloniaFact]
    public void IndentOutdent_MoveTheSelectedRowRepeatedly_AndRefuseWithAMessage()
    {
        using var open = new OpenWindow();
        Select(open, Row(open, "40.01"));
        Key(open, PhysicalKey.ArrowRight, RawInputModifiers.Alt);
        // The first row at its level has no row above it to go under.
        Assert.Equal(Strings.CannotDemoteFirst, open.Model.Status);

        Select(open, Row(open, "40.02"));
        // Each press moves the row one level deeper, from level 1 to 3 in two presses, and the
        // selection follows it.
        Key(open, PhysicalKey.ArrowRight, RawInputModifiers.Alt);
        Key(open, PhysicalKey.ArrowRight, RawInputModifiers.Alt);
        Assert.Equal(3, Row(open, "40.02").Level);
        Assert.Same(Row(open, "40.02"), open.Grid.SelectedItem);
        Key(open, PhysicalKey.ArrowLeft, RawInputModifiers.Alt);
        Key(open, PhysicalKey.ArrowLeft, RawInputModifiers.Alt);
        Assert.Equal(1, Row(open, "40.02").Level);
        Key(open, PhysicalKey.ArrowLeft, RawInputModifiers.Alt);
        Assert.Equal(Strings.AlreadyTopLevel, open.Model.Status);

        // A copy of the body cannot go under the body.
        open.Model.DuplicateStructureRowCommand.Execute(Row(open, "40.01"));
        // The duplicate is selected, and demoting it would put it inside the body it copies, so
        // the move is refused with the cycle message.
        Key(open, PhysicalKey.ArrowRight, RawInputModifiers.Alt);
        Assert.Equal(Strings.WouldMakeCycle, open.Model.Status);
    }

    [AvaloniaFact]
    public void DuplicateDelete_ThroughTheRowButtons_AndCtrlZ_BringsTheRowBack()
    {
        using var open = new OpenWindow();
        var count = Rows(open).Count;
        var drive = Row(open, "40.03");
        Select(open, drive);
        ClickRowButton(open, drive, 0);
        // Duplicating 40.03 adds three rows, the copy and what is shown under it, and selects the
        // copy.
        Assert.Equal(count + 3, Rows(open).Count);
        Assert.Equal("40.03", open.Model.SelectedRow!.Code);
        Assert.NotSame(drive, open.Model.SelectedRow);

        var copy = open.Model.SelectedRow.Usage!.Id;
        // The copy's usage id is kept to check that undo restores that same usage.
        ClickRowButton(open, open.Model.SelectedRow, 1);
        Assert.Equal(count, Rows(open).Count);
        Assert.Equal(Strings.RowDeleted, open.Model.Status);

        // Focus goes back to the grid so Ctrl+Z reaches its binding.
        open.Grid.Focus();
        Key(open, PhysicalKey.Z, RawInputModifiers.Control);
        Assert.Equal(count + 3, Rows(open).Count);
        Assert.Contains(Rows(open), row => row.Usage?.Id == copy);
        // After the only deletion is undone, nothing is left to undo.
        Assert.False(open.Model.CanUndoDelete);
    }
}
