using System.Collections.ObjectModel;
using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;

using Quaremex.App.Resources;
using Quaremex.Calculation;
using Quaremex.Domain;
using Quaremex.IO.Import;

namespace Quaremex.App.ViewModels;

/// <summary>
/// A BOM-importáló varázsló állapota.
///
/// A varázsló nem végzi maga az importálást egyetlen ugrásban: a felhasználó minden
/// találgatást <em>lát</em>, és <em>felül tud bírálni</em>. Ez adja a varázsló lényegét.
/// </summary>
public sealed partial class ImportWizardViewModel : ObservableObject
{
    /// <summary>
    /// While true, the change handlers do nothing. This keeps the code's own property assignments
    /// from re-entering Reload or Refresh.
    /// </summary>
    private bool loading;

    /// <summary>A forrás fájl neve — ez lesz az importált gyökér neve is.</summary>
    public string FileName { get; }

    /// <summary>A lapok — a választó a párbeszédpanelen áll.</summary>
    public ObservableCollection<TableSheet> Sheets { get; }

    /// <summary>A kiválasztott lap.</summary>
    [ObservableProperty]
    private TableSheet? selectedSheet;

    /// <summary>Az oszlop-hozzárendelés sorai: forrás oszlop ↔ mező, szerkeszthető.</summary>
    public ObservableCollection<MappingRowViewModel> Mappings { get; } = [];

    /// <summary>Az előnézet: azt mutatja, amit az importálás létrehozna, mielőtt elkötelezné magát.</summary>
    public ObservableCollection<string> Preview { get; } = [];

    /// <summary>A fejlécsor sorszáma — maga is szerkeszthető, mert a detektor nem fogja mindig eltalálni.</summary>
    [ObservableProperty]
    private int headerRow;

    /// <summary>A hierarchia módja — a detektor találata, de felülírható.</summary>
    [ObservableProperty]
    private HierarchyMode mode;

    /// <summary>A hierarchia módjai, a választóhoz.</summary>
    public IReadOnlyList<HierarchyMode> Modes { get; } = Enum.GetValues<HierarchyMode>();

    /// <summary>A detektor bizonyossága emberi szöveggel.</summary>
    [ObservableProperty]
    private string confidenceText = string.Empty;

    /// <summary>Mit fog létrehozni az importálás — soronként.</summary>
    [ObservableProperty]
    private string summary = string.Empty;

    /// <summary>A detektorból összeállt terv — a felülírással együtt.</summary>
    private HierarchyPlan plan = HierarchyPlan.Flat;

    /// <summary>Az összeállt terv — a felhasználó felülírásaival együtt.</summary>
    public HierarchyPlan Plan => plan with { Mode = Mode };

    /// <summary>Az aktuális párosítás — abból áll össze, amit a felhasználó a listán állított be.</summary>
    public IReadOnlyList<ColumnMapping> ColumnMappings =>
        Mappings.Select(row => new ColumnMapping(row.Index, row.Header, row.Field, KeyFor(row))).ToList();

    /// <summary>
    /// Only attribute columns get a key. It is built from the raw column index with invariant
    /// formatting, so index 3 always gives "col3".
    /// </summary>
    private static string? KeyFor(MappingRowViewModel row) =>
        row.Field == ImportField.Custom ? "col" + row.Index.ToString(CultureInfo.InvariantCulture) : null;

    public ImportWizardViewModel(string fileName, IReadOnlyList<TableSheet> sheets)
    {
        FileName = fileName;
        Sheets = new ObservableCollection<TableSheet>(sheets);
        // Guarded so that setting the first sheet does not trigger Reload from the change handler;
        // Reload then runs exactly once below.
        loading = true;
        SelectedSheet = Sheets.FirstOrDefault();
        loading = false;
        Reload();
    }

    /// <summary>Újrafuttatja a detektorokat a kiválasztott lapon, és újraépíti a hozzárendelést.</summary>
    private void Reload()
    {
        TableSheet? sheet = SelectedSheet;
        if (sheet is null)
        {
            return;
        }

        loading = true;

        // Zero means "not chosen yet", so the header row is detected. A nonzero row is kept as it
        // is.
        if (HeaderRow == 0)
        {
            HeaderRow = ColumnDetector.DetectHeaderRow(sheet.Rows);
        }

        // The plan is detected again on every reload. The mode assignment below therefore discards
        // any mode the user chose earlier.
        plan = HierarchyDetector.Detect(sheet.Rows, HeaderRow);
        Mode = plan.Mode;
        ConfidenceText = plan.Confidence switch
        {
            DetectionConfidence.High => Strings.ConfidenceHigh,
            DetectionConfidence.Medium => Strings.ConfidenceMedium,
            DetectionConfidence.Low => Strings.ConfidenceLow,
            _ => Strings.HierarchyNotFound,
        };

        // A header row past the end of the sheet yields no headers instead of an index error.
        IReadOnlyList<string> headers = HeaderRow < sheet.Rows.Count ? sheet.Rows[HeaderRow] : [];
        IReadOnlyList<ColumnMapping> mappings = ColumnDetector.Detect(headers, plan);
        // The rows are rebuilt, so field overrides are lost whenever the sheet or the header row
        // changes.
        Mappings.Clear();
        foreach (ColumnMapping mapping in mappings)
        {
            Mappings.Add(new MappingRowViewModel(this, mapping.Index, mapping.Header, mapping.Field));
        }

        loading = false;
        // One refresh after all properties and rows are set, with the handlers enabled again.
        Refresh();
    }

    /// <summary>
    /// Újraépíti az előnézetet. A felhasználó mezőre változtatásakor is meghívódik —
    /// azonnal látszania kell, mi lesz az eredmény.
    /// </summary>
    public void Refresh()
    {
        // Cleared before the null check, so no stale preview stays visible when no sheet is
        // selected.
        Preview.Clear();

        TableSheet? sheet = SelectedSheet;
        if (sheet is null)
        {
            return;
        }

        try
        {
            ImportResult result = BomImporter.Import(new ImportRequest
            {
                Rows = sheet.Rows,
                Mappings = ColumnMappings,
                Plan = Plan,
                HeaderRow = HeaderRow,
                RootName = FileName,
            });

            IReadOnlyList<BomRow> rows = BomCalculator.Calculate(result.Project, null).Rows;
            // The preview shows at most 400 lines, indented three spaces per level. For example,
            // level 2 gets 6 spaces.
            foreach (BomRow row in rows.Take(400))
            {
                Preview.Add(new string(' ', row.Level * 3) + Describe(row.Item) + " — " + Quantity(row));
            }

            Summary = string.Format(CultureInfo.CurrentCulture, Strings.ImportSummary, result.UsagesCreated, result.ItemsCreated) +
                      (result.Notes.Count > 0 ? string.Format(CultureInfo.CurrentCulture, Strings.ImportSummaryNotes, result.Notes.Count) : string.Empty);

            // At most 20 notes are listed after the tree. The summary still reports the full
            // count.
            foreach (ImportNote note in result.Notes.Take(20))
            {
                Preview.Add(string.Format(CultureInfo.CurrentCulture, Strings.ImportNoteRow, note.Row, note.Message));
            }
        }
        catch (Exception exception) when (exception is InvalidOperationException or FormatException)
        {
            Summary = string.Format(CultureInfo.CurrentCulture, Strings.ImportParseFailed, exception.Message);
        }
    }

    /// <summary>Kód + név, ha van kód; különben csak a név.</summary>
    private static string Describe(Item item) => string.IsNullOrWhiteSpace(item.Code) ? item.Name : item.Code + " " + item.Name;

    /// <summary>
    /// Up to three decimals in the current culture. For example, 2.5 gives "2.5" and 1.23456 gives
    /// "1.235".
    /// </summary>
    private static string Quantity(BomRow row) => row.TotalQuantity.ToString("0.###", CultureInfo.CurrentCulture) + " " + Units.Shown(row.Item.Unit);

    partial void OnSelectedSheetChanged(TableSheet? value)
    {
        if (!loading)
        {
            Reload();
        }
    }

    partial void OnHeaderRowChanged(int value)
    {
        if (!loading)
        {
            Reload();
        }
    }

    /// <summary>
    /// A mode change only refreshes and does not run detection again, so the column overrides
    /// survive.
    /// </summary>
    partial void OnModeChanged(HierarchyMode value)
    {
        if (!loading)
        {
            Refresh();
        }
    }
}
