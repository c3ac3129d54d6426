using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Quaremex.Calculation;
using Quaremex.Domain;
using Quaremex.IO.Import;

namespace Quaremex.App.ViewModels;
public sealed partial class MappingRowViewModel(ImportWizardViewModel owner, int index, string header, ImportField field)
    : ObservableObject
{
    public IReadOnlyList<ImportField> Fields { get; } = Enum.GetValues<ImportField>();
    public int Index { get; } = index;
    /// <summary>
    /// A blank or whitespace header falls back to a one-based label, so index 0 shows as "Колонка
    /// 1".
    /// </summary>
    public string Header { get; } = string.IsNullOrWhiteSpace(header) ? $"Колонка {index + 1}" : header;

    [ObservableProperty]
    private ImportField field = field;

    /// <summary>
    /// Every field change re-runs the whole import and preview through the owner, not just this
    /// column.
    /// </summary>
    partial void OnFieldChanged(ImportField value) => owner.Refresh();
}

public sealed partial class ImportWizardViewModel : ObservableObject
{
    private bool loading;

    public ImportWizardViewModel(string fileName, IReadOnlyList<TableSheet> sheets)
    {
        FileName = fileName;
        Sheets = new ObservableCollection<TableSheet>(sheets);
        // Suppresses OnSelectedSheetChanged during construction, so Reload runs exactly once,
        // explicitly, below.
        loading = true;
        SelectedSheet = Sheets.FirstOrDefault();
        loading = false;
        Reload();
    }

    public string FileName { get; }
    public ObservableCollection<TableSheet> Sheets { get; }
    public ObservableCollection<MappingRowViewModel> Mappings { get; } = [];
    public ObservableCollection<string> Preview { get; } = [];
    public IReadOnlyList<HierarchyMode> Modes { get; } = Enum.GetValues<HierarchyMode>();

    // Источник правды о найденной структуре.
    private HierarchyPlan plan = HierarchyPlan.Flat;

    /// <summary>План с учётом того, что пользователь выбрал вручную.</summary>
    public HierarchyPlan Plan => plan with { Mode = Mode };

    /// <summary>
    /// Rebuilt from Mappings on every access, so each preview sees the current column choices.
    /// </summary>
    public IReadOnlyList<ColumnMapping> ColumnMappings => Mappings
        .Select(row => new ColumnMapping(row.Index, row.Header, row.Field, KeyFor(row))).ToList();

    // Колонки с кодами уровней не сопоставляются с полями документа — иначе импорт создал бы
    // позицию-обозначение уровня; по ним мы лишь распознали структуру.
    private static string? KeyFor(MappingRowViewModel row) =>
        row.Field == ImportField.LevelCode ? "col" + row.Index.ToString(CultureInfo.InvariantCulture) : null;

    [ObservableProperty]
    private TableSheet? selectedSheet;

    [ObservableProperty]
    private int headerRow;

    [ObservableProperty]
    private HierarchyMode mode;

    [ObservableProperty]
    private string confidenceText = string.Empty;

    [ObservableProperty]
    private string summary = string.Empty;

    partial void OnSelectedSheetChanged(TableSheet? value) { if (!loading) Reload(); }
    partial void OnHeaderRowChanged(int value) { if (!loading) Reload(); }
    partial void OnModeChanged(HierarchyMode value) { if (!loading) Refresh(); }

    private void Reload()
    {
        var sheet = SelectedSheet;
        if (sheet is null) return;

        // HeaderRow and Mode are assigned below; without this flag their change handlers would
        // re-enter Reload or Refresh mid-way.
        loading = true;
        // Zero means "not chosen yet" and triggers auto-detection, so an explicit choice of row 0
        // is replaced by the detected row.
        if (HeaderRow == 0) HeaderRow = ColumnDetector.DetectHeaderRow(sheet.Rows);
        plan = HierarchyDetector.Detect(sheet.Rows, HeaderRow);
        // Overwrites any mode the user picked manually with the detected one whenever the sheet or
        // header row changes.
        Mode = plan.Mode;

        ConfidenceText = plan.Confidence switch
        {
            DetectionConfidence.High => "уверенность: высокая",
            DetectionConfidence.Medium => "уверенность: средняя",
            DetectionConfidence.Low => "уверенность: низкая",
            _ => "иерархия не найдена",
        };

        // A header row past the end of the sheet yields an empty header, so detection gets no
        // header names instead of an index error.
        var header = HeaderRow < sheet.Rows.Count ? sheet.Rows[HeaderRow] : Array.Empty<string?>();
        var detected = ColumnDetector.Detect(header, plan);
        Mappings.Clear();
        foreach (var mapping in detected)
            Mappings.Add(new MappingRowViewModel(this, mapping.Index, mapping.Header, mapping.Field));
        // Cleared before Refresh, because Refresh itself does not check the flag.
        loading = false;
        Refresh();
    }

    public void Refresh()
    {
        Preview.Clear();
        var sheet = SelectedSheet;
        if (sheet is null) return;
        try
        {
            var result = BomImporter.Import(new ImportRequest
            {
                Rows = sheet.Rows,
                Mappings = ColumnMappings,
                Plan = Plan,
                HeaderRow = HeaderRow,
                RootName = FileName,
            });
            var snapshot = BomCalculator.Calculate(result.Project);
            // The preview is capped at 400 rows and 20 notes to keep the list light. Indent is
            // three spaces per level, so level 2 gets six spaces.
            foreach (var row in snapshot.Rows.Take(400))
                Preview.Add(new string(' ', row.Level * 3) + Describe(row.Item) + " — " + Quantity(row));
            Summary = $"строк: {result.UsagesCreated}, позиций: {result.ItemsCreated}"
                      + (result.Notes.Count > 0 ? $", замечаний: {result.Notes.Count}" : string.Empty);
            foreach (var note in result.Notes.Take(20)) Preview.Add($"⚠ строка {note.Row}: {note.Message}");
        }
        catch (Exception exception) when (exception is InvalidOperationException or FormatException)
        {
            Summary = "Не удалось разобрать: " + exception.Message;
        }
    }

    private static string Describe(Domain.Item item) =>
        string.IsNullOrWhiteSpace(item.Code) ? item.Name : item.Code + " " + item.Name;

    /// <summary>
    /// Shows at most three decimals in the user's culture, for example 1.23456 as "1,235" under
    /// Russian settings, and 2 as "2".
    /// </summary>
    private static string Quantity(BomRow row) =>
        row.TotalQuantity.ToString("0.###", CultureInfo.CurrentCulture) + " " + row.Item.Unit;
}
