using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quaremex.App.Resources;
using Quaremex.Calculation;
using Quaremex.Domain;
using Quaremex.Domain.Text;
using Quaremex.IO.Export;
using Quaremex.IO.Import;
using Quaremex.IO.Projects;

namespace Quaremex.App.ViewModels;

/// <summary>
/// The whole interactive state. Structural edits change the Domain aggregate and ask for a
/// recalculation; the recalculation rebuilds the two presentation trees, and since both are
/// keyed by node identity the selection and expansion overwhelmingly survive.
/// </summary>
public sealed partial class MainWindowViewModel : ObservableObject
{
	private static readonly Services.FileFilter ProjectFilter = new(Strings.ProjectFileType, ["*.quaremex"]);
	private static readonly Services.FileFilter TableFilter = new(Strings.TableFileType, ["*.xlsx", "*.xlsm", "*.csv", "*.tsv", "*.txt"]);

	/// <summary>Grouping edits arrive key by key; recalculate once they stop.</summary>
	private static readonly TimeSpan RecalculateDelay = TimeSpan.FromMilliseconds(300);

	private static readonly TimeSpan AutosaveDelay = TimeSpan.FromSeconds(2);

	/// <summary>Application-owned shell capabilities (file dialogs, clipboard, confirmations).</summary>
	private readonly Services.IShellServices shell;

	/// <summary>Where the autosaved session is kept.</summary>
	private readonly SessionStore sessions;

	/// <summary>Updates for this program.</summary>
	public UpdatesViewModel Updates { get; }

	/// <summary>
	/// Defers a recalculation until the last change within <see cref="RecalculateDelay"/>.
	/// </summary>
	private readonly DispatcherTimer recalculateTimer;

	/// <summary>
	/// Saves the session after the last edit.
	/// </summary>
	private readonly DispatcherTimer autosaveTimer;

	/// <summary>Collapsed nodes survive a recalculation through their paths, not references.</summary>
	private readonly Dictionary<TreePath, TreeRowViewModel> rowsByPath = [];
	private readonly HashSet<TreePath> collapsedPaths = [];
	private List<TreePath> visiblePaths = [];

	/// <summary>
	/// The rows currently connected to the tree controls. Replaced when rows appear or
	/// disappear, updated in place otherwise.
	/// </summary>
	public ObservableCollection<TreeRowViewModel> TreeRows { get; } = [];
	public ObservableCollection<CatalogueRowViewModel> Catalogue { get; } = [];
	public ObservableCollection<GroupViewModel> Groups { get; } = [];
	public ObservableCollection<ChoiceViewModel> Choices { get; } = [];
	public ObservableCollection<SummaryLine> SummaryLines { get; } = [];
	public ObservableCollection<CostLine> CostLines { get; } = [];
	public ObservableCollection<string> Problems { get; } = [];
	public ObservableCollection<string> WhereUsed { get; } = [];
	public ObservableCollection<Scenario> Scenarios { get; } = [];
	public ObservableCollection<ColumnDefinition> ColumnList { get; } = [];

	[ObservableProperty] private TreeRowViewModel? selectedRow;
	[ObservableProperty] private CatalogueRowViewModel? selectedCatalogueRow;
	[ObservableProperty] private GroupViewModel? selectedGroup;
	[ObservableProperty] private GroupMemberViewModel? selectedGroupMember;
	[ObservableProperty] private string status = string.Empty;
	[ObservableProperty] private string statistics = string.Empty;
	[ObservableProperty] private string whereUsedTitle = Strings.WhereUsed;
	[ObservableProperty] private string catalogueFilter = string.Empty;
	[ObservableProperty] private Scenario? activeScenario;
	[ObservableProperty] private decimal batch = 1;

	// Costing. Edited in the window and persisted with the project.
	[ObservableProperty] private decimal labourRate;
	[ObservableProperty] private decimal overheadPercent;
	[ObservableProperty] private decimal markupPercent;

	/// <summary>The aggregate. Replaces itself on Open and New.</summary>
	public BomProject Project { get; private set; }

	/// <summary>The latest calculation.</summary>
	public CalculationResult Result { get; private set; }

	/// <summary>Where the project lives; cleared by New and Open.</summary>
	[ObservableProperty] private string? projectPath;

	/// <summary>The project on screen is the ready-made example, not one of mine.</summary>
	[ObservableProperty] private bool isSampleProject;

	/// <summary>True when any remark has been recorded since the last recalculation.</summary>
	public bool HasProblems => Problems.Count > 0;

	/// <summary>
	/// What the next undo will restore. Kept through selection changes, recalculations
	/// and saving, and cleared by editing the tree or loading another project, since a
	/// restored state from the old document would be wrong in either case.
	/// </summary>
	private BomProject? deletedState;

	public bool CanUndoDelete => deletedState is not null;

	/// <summary>
	/// Set while the scenario and costing fields are filled from the project, so that
	/// their change handlers do not write back.
	/// </summary>
	private bool suspended;


	public MainWindowViewModel(Services.IShellServices shell, SessionStore? sessions = null)
	{
		this.shell = shell;
		this.sessions = sessions ?? SessionStore.Default;
		Updates = UpdatesViewModel.ForThisProgram(shell, this.sessions.Directory);

		recalculateTimer = new DispatcherTimer { Interval = RecalculateDelay };
		// The timer stops itself on each tick, so it fires once per burst of changes.
		recalculateTimer.Tick += (_, _) => { recalculateTimer.Stop(); Recalculate(); };

		autosaveTimer = new DispatcherTimer { Interval = AutosaveDelay };
		autosaveTimer.Tick += (_, _) => { autosaveTimer.Stop(); SaveSession(); };

		Project = new BomProject();
		// The empty project is calculated here so that Result and the bound collections exist
		// before Initialize runs.
		Recalculate();
	}

	/// <summary>
	/// Restores the session from the previous run, or shows the example project when
	/// there is none. Kept separate from the constructor so that the main window can be
	/// placed first and everything else afterwards.
	/// </summary>
	public void Initialize()
	{
		var state = sessions.TryLoad();
		if (state is null)
		{
			LoadSample();
			return;
		}

		Project = state.Project;
		ProjectPath = state.ProjectPath;
		IsSampleProject = state.IsSample;
		// Cached rows and collapsed paths are keyed by ids of the previous document, so they are
		// cleared before the first recalculation.
		rowsByPath.Clear();
		collapsedPaths.Clear();
		visiblePaths = [];
		// Recalculate sets Status to the remark count, so the restored message comes after it.
		Recalculate();
		Status = state.ProjectPath is null
			? Strings.RestoredUnsaved
			: string.Format(CultureInfo.CurrentCulture, Strings.RestoredFile, Path.GetFileName(state.ProjectPath));

		// The caption must say what is open; the thing being opened is not known until
		// the session has been read.
		OnPropertyChanged(nameof(Title));
	}

	/// <summary>The window caption: the file name, or the project's name while unsaved.</summary>
	public string Title => string.Format(
		CultureInfo.CurrentCulture,
		Strings.WindowTitle,
		ProjectPath is not null ? Path.GetFileName(ProjectPath) : Project.Name ?? Strings.Untitled);

	/// <summary>The file name, or the project's name while unsaved.</summary>
	public string ProjectCaption => ProjectPath is not null
		? Path.GetFileName(ProjectPath)
		: Project.Name ?? Strings.Untitled;

	public void Recalculate()
	{
		Result = BomCalculator.Calculate(Project, Project.ActiveScenario);

		ApplyResult();
		// Every recalculation, including the one after loading, restarts the autosave countdown.
		ScheduleAutosave();
	}

	/// <summary>Called from rows when a number, unit or position changes.</summary>
	public void OnStructureValueChanged() => Schedule();

	/// <summary>Called from catalogue rows after editing an item (code, name, unit, kind, or a catalogue column).</summary>
	public void OnCatalogueChanged() => Schedule();

	/// <summary>Called from group views after a group is edited.</summary>
	public void OnGroupsChanged() => Schedule();

	/// <summary>A different member was made the group's base variant.</summary>
	public void OnBaseVariantChanged(SubstitutionGroup group)
	{
		// Only the members of the selected group are refreshed here. Other group views are
		// reloaded by the scheduled recalculation.
		foreach (var member in SelectedGroup?.Members ?? [])
			if (member.Item.Id != group.BaseItemId)
				member.IsBase = false;
		Schedule();
	}

	/// <summary>
	/// Inserts a copy of the row right after it, carrying over its scenario choices.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanChangeStructureRow))]
	private void DuplicateStructureRow(TreeRowViewModel row)
	{
		if (!CanChangeStructureRow(row))
			return;

		var original = row.Usage!;
		// Later siblings move down one place to make room. With orders 1, 2 and 3, duplicating 2
		// turns 3 into 4, and the copy takes 3.
		foreach (var sibling in Project.ChildrenOf(original.ParentId).Where(usage => usage.Order > original.Order))
			sibling.Order++;

		var copy = original.Clone(Guid.NewGuid());
		copy.Order = original.Order + 1;
		Project.Usages.Add(copy);
		// The copy receives the original's per-usage choice and optional flag in every scenario,
		// so that it resolves the same way in each of them.
		foreach (var scenario in Project.Scenarios)
		{
			if (scenario.UsageChoices.TryGetValue(original.Id, out var choice))
				scenario.UsageChoices[copy.Id] = choice;
			if (scenario.EnabledOptionalUsages.Contains(original.Id))
				scenario.EnabledOptionalUsages.Add(copy.Id);
		}

		MarkTouched();
		Recalculate();
		SelectedRow = TreeRows.FirstOrDefault(row => row.Usage?.Id == copy.Id);
	}

	[RelayCommand(CanExecute = nameof(CanChangeStructureRow))]
	private void DeleteStructureRow(TreeRowViewModel row)
	{
		if (!CanChangeStructureRow(row))
			return;

		var before = Project.Clone();
		Project.RemoveUsage(row.Usage!.Id);
		MarkTouched();
		Recalculate();
		// The snapshot is stored only after MarkTouched and Recalculate, because MarkTouched
		// clears it. Remembering it any earlier would discard it at once and leave nothing to
		// undo.
		RememberDeletion(before);
		// Recalculate overwrites Status with the remark count, so any message meant to stay must
		// be set after it.
		Status = Strings.RowDeleted;
	}

	private void RememberDeletion(BomProject? state)
	{
		deletedState = state;
		OnPropertyChanged(nameof(CanUndoDelete));
		UndoDeleteCommand.NotifyCanExecuteChanged();
	}

	[RelayCommand(CanExecute = nameof(CanUndoDelete))]
	private void UndoDelete()
	{
		var restored = deletedState;
		if (restored is null)
			return;

		RememberDeletion(null);
		Project = restored;
		// The restored project holds different object instances, so cached rows bound to the old
		// usages are dropped and the visible order is reset to force a full rebuild. Collapsed
		// paths are kept, and RebuildTree trims the ones that no longer exist.
		rowsByPath.Clear();
		visiblePaths = [];
		SelectedRow = null;
		SelectedCatalogueRow = null;
		Recalculate();
		Status = Strings.DeletionUndone;
	}

	[RelayCommand]
	private void Indent()
	{
		if (SelectedRow?.Usage is not { } usage)
			return;
		// The preceding item of the same parent becomes the new parent. Moving a subtree
		// under its own child would disconnect it, so that is refused with the reason.
		var siblings = Project.ChildrenOf(usage.ParentId).ToList();
		var index = siblings.FindIndex(candidate => candidate.Id == usage.Id);
		if (index <= 0)
		{
			Status = Strings.CannotDemoteFirst;
			return;
		}

		// ParentId refers to an item, so the new parent is the preceding sibling's item, and the
		// usage is appended after that item's existing children.
		var newParent = siblings[index - 1].ItemId;
		if (BomValidator.WouldCreateCycle(Project, newParent, usage.ItemId))
		{
			Status = Strings.WouldMakeCycle;
			return;
		}

		usage.ParentId = newParent;
		usage.Order = Project.NextOrder(newParent);
		var moved = SelectedRow.Path;
		// Tree paths are made of usage ids. The new position is the previous sibling's path with
		// this usage appended.
		var target = SelectedRow.Path.Parent.Child(siblings[index - 1].Id).Child(usage.Id);
		MoveCollapsedPaths(moved, target);
		MarkTouched();
		Recalculate();
		// The moved row has a new path, so it is selected again there for the next Alt+arrow.
		SelectedRow = rowsByPath.GetValueOrDefault(target);
	}

	[RelayCommand]
	private void Outdent()
	{
		if (SelectedRow is not { Usage: { } usage } row)
			return;
		// Rows are in depth-first order. A parent row without a usage is a root, so its direct
		// children cannot move further out.
		if (VisibleParentOf(row) is not { Usage: { } parent } parentRow)
		{
			Status = Strings.AlreadyTopLevel;
			return;
		}

		// The usage moves to the grandparent item and is appended after that item's existing
		// children.
		usage.ParentId = parent.ParentId;
		usage.Order = Project.NextOrder(usage.ParentId);
		var moved = SelectedRow.Path;
		// The parent row's path without its last step, with this usage appended, is the node's new
		// position one level up.
		var target = parentRow.Path.Parent.Child(usage.Id);
		MoveCollapsedPaths(moved, target);
		MarkTouched();
		Recalculate();
		// The moved row has a new path, so it is selected again there for the next Alt+arrow.
		SelectedRow = rowsByPath.GetValueOrDefault(target);
	}

	/// <summary>
	/// Keeps collapsed subtrees with the node moved by Indent or Outdent. Paths identify
	/// ancestors by usage id, so an ordinary recalculation can preserve this state.
	/// </summary>
	private void MoveCollapsedPaths(TreePath from, TreePath to)
	{
		var moved = collapsedPaths.Where(path => path.IsWithin(from)).ToList();
		collapsedPaths.ExceptWith(moved);
		collapsedPaths.UnionWith(moved.Select(path => path.Rebase(from, to)));
	}

	/// <summary>The nearest shown row one level up, the root counting as a level.</summary>
	private TreeRowViewModel? VisibleParentOf(TreeRowViewModel row)
	{
		// Scanning backwards, the first row one level shallower is the parent, since its
		// descendants come between it and the row.
		for (var index = TreeRows.IndexOf(row) - 1; index >= 0; index--)
			if (TreeRows[index].Level == row.Level - 1)
				return TreeRows[index];
		return null;
	}

	/// <summary>The single root most structures have, or the project's only item.</summary>
	private Guid RootId() => Result.Roots.FirstOrDefault()?.Item.Id ?? Project.Items.FirstOrDefault()?.Id ?? Guid.Empty;

	// ---- Catalogue ----

	[RelayCommand]
	private void AddCatalogueItem()
	{
		var item = new Item { Name = Strings.NewItem, Kind = ItemKind.Material };
		Project.Items.Add(item);
		MarkTouched();
		Recalculate();
		SelectedCatalogueRow = Catalogue.FirstOrDefault(row => row.Item.Id == item.Id);
	}

	[RelayCommand]
	private async Task DeleteCatalogueItemAsync()
		=> await DeleteCatalogueRowAsync(SelectedCatalogueRow);

	[RelayCommand]
	private void DuplicateCatalogueRow(CatalogueRowViewModel? row)
	{
		// The row may belong to a previous project, so the item must still be in the current
		// catalogue.
		if (row is null || !Project.Items.Contains(row.Item))
			return;

		var copy = row.Item.Clone(Guid.NewGuid());
		// The copy drops its code, group and source links. Keeping them would give two items the
		// same code and put the copy in the original's group.
		copy.Code = string.Empty;
		copy.Name += Strings.CopySuffix;
		copy.GroupId = null;
		copy.SourceId = null;
		Project.Items.Add(copy);
		MarkTouched();
		Recalculate();
		SelectedCatalogueRow = Catalogue.FirstOrDefault(row => row.Item.Id == copy.Id);
	}

	[RelayCommand]
	private async Task DeleteCatalogueRowAsync(CatalogueRowViewModel? row)
	{
		if (row is null || !Project.Items.Contains(row.Item))
			return;

		var project = Project;
		if (Quaremex.Calculation.WhereUsed.IsUsed(Project, row.Item.Id))
		{
			var places = Quaremex.Calculation.WhereUsed.Find(Project, row.Item.Id).Count;
			if (!await shell.ConfirmAsync(Strings.ItemInUse, string.Format(
				CultureInfo.CurrentCulture, Strings.DeleteUsedItemQuestion, row.Item.Display, places)))
				return;
		}
		// The confirmation is awaited, so the project may have been replaced by Open, New or Undo,
		// or the item removed, while the dialog was up. Both are checked again so that a stale row
		// never deletes from the wrong document.
		if (Project != project || !Project.Items.Contains(row.Item))
			return;

		var before = Project.Clone();
		Project.RemoveItem(row.Item.Id);
		MarkTouched();
		Recalculate();
		RememberDeletion(before);
		Status = Strings.ItemDeleted;
	}

	[RelayCommand]
	private void AddGroup()
	{
		var group = new SubstitutionGroup { Name = Strings.NewGroup };
		if (SelectedCatalogueRow is { } row)
		{
			group.BaseItemId = row.Item.Id;
			group.Members.Add(new GroupMember { ItemId = row.Item.Id });
			row.Item.GroupId = group.Id;
		}

		Project.Groups.Add(group);
		MarkTouched();
		Recalculate();
		SelectedGroup = Groups.FirstOrDefault(candidate => candidate.Group.Id == group.Id);
	}

	[RelayCommand]
	private void AddGroupMember()
	{
		if (SelectedGroup is not { } view || SelectedCatalogueRow is not { } row)
		{
			Status = Strings.ChooseGroupAndItem;
			return;
		}
		if (view.Group.Contains(row.Item.Id))
			return;

		// A new member gets a priority equal to the old member count, which places it after the
		// existing members.
		view.Group.Members.Add(new GroupMember { ItemId = row.Item.Id, Priority = view.Group.Members.Count });
		row.Item.GroupId = view.Group.Id;
		// The first member added to a group with no base becomes its base.
		if (view.Group.BaseItemId == Guid.Empty)
			view.Group.BaseItemId = row.Item.Id;
		MarkTouched();
		Recalculate();
	}

	[RelayCommand]
	private void RemoveGroupMember()
	{
		if (SelectedGroup is not { } view || SelectedGroupMember is not { } member)
			return;

		var before = Project.Clone();
		view.Group.Members.RemoveAll(candidate => candidate.ItemId == member.Item.Id);
		if (Project.FindItem(member.Item.Id) is { } item && item.GroupId == view.Group.Id)
			item.GroupId = null;
		// When the base member is removed, the first remaining member in list order becomes the
		// base, or Guid.Empty when none remain.
		if (view.Group.BaseItemId == member.Item.Id)
			view.Group.BaseItemId = view.Group.Members.Count > 0 ? view.Group.Members[0].ItemId : Guid.Empty;
		MarkTouched();
		Recalculate();
		RememberDeletion(before);
	}

	[RelayCommand]
	private void RemoveGroup()
	{
		if (SelectedGroup is not { } view)
			return;

		var before = Project.Clone();
		// References to the group are cleared from items and usages before it is removed, so that
		// nothing points at a missing group.
		foreach (var member in Project.Items.Where(item => item.GroupId == view.Group.Id))
			member.GroupId = null;
		foreach (var usage in Project.Usages.Where(usage => usage.GroupId == view.Group.Id))
			usage.GroupId = null;
		Project.Groups.Remove(view.Group);
		MarkTouched();
		Recalculate();
		RememberDeletion(before);
	}

	[RelayCommand]
	private void AddScenario()
	{
		// A new scenario starts as a copy of the active one's choices and batch size.
		var source = Project.ActiveScenario.Clone();
		var created = new Scenario
		{
			Name = string.Format(CultureInfo.CurrentCulture, Strings.ScenarioName, Project.Scenarios.Count + 1),
			Batch = source.Batch,
		};
		foreach (var (group, variant) in source.GroupChoices)
			created.GroupChoices[group] = variant;
		foreach (var (usage, variant) in source.UsageChoices)
			created.UsageChoices[usage] = variant;
		created.EnabledOptionalUsages.UnionWith(source.EnabledOptionalUsages);

		Project.Scenarios.Add(created);
		Project.ActiveScenarioId = created.Id;
		MarkTouched();
		Recalculate();
	}

	[RelayCommand]
	private void NewProject()
	{
		RememberDeletion(null);
		Project = new BomProject { Name = Strings.NewProject };
		var root = new Item { Name = Strings.DefaultProductName, Kind = ItemKind.Assembly };
		Project.Items.Add(root);
		Project.PinnedRoots.Add(root.Id);
		ProjectPath = null;
		IsSampleProject = false;
		rowsByPath.Clear();
		collapsedPaths.Clear();
		visiblePaths = [];
		Recalculate();
	}

	[RelayCommand]
	private void LoadSample()
	{
		RememberDeletion(null);
		Project = SampleProject.Create();
		ProjectPath = null;
		IsSampleProject = true;
		rowsByPath.Clear();
		collapsedPaths.Clear();
		visiblePaths = [];
		Recalculate();
	}

	[RelayCommand]
	private async Task OpenProjectAsync()
	{
		var path = await shell.PickFileToOpenAsync(Strings.ShortcutOpen, [ProjectFilter]);
		if (path is null)
			return;

		try
		{
			Project = await ProjectFile.LoadAsync(path);
			// The undo snapshot and the tree state are reset only after a successful load, so a
			// failed open leaves the current document untouched.
			RememberDeletion(null);
			ProjectPath = path;
			IsSampleProject = false;
			rowsByPath.Clear();
			collapsedPaths.Clear();
			visiblePaths = [];
			Recalculate();
			Status = string.Format(CultureInfo.CurrentCulture, Strings.Opened, Path.GetFileName(path));
			Services.AppLog.Information("Opened project {Path}", path);
		}
		catch (Exception ex) when (ex is ProjectFormatException or IOException)
		{
			Services.AppLog.Warning(ex, "Could not open project {Path}", path);
			Status = ex.Message;
		}
		catch (Exception ex)
		{
			Services.AppLog.Error(ex, "Unexpected failure while opening project {Path}", path);
			Status = Services.AppLog.UnexpectedMessage(ex);
		}
	}

	[RelayCommand]
	private async Task SaveProjectAsync()
	{
		if (ProjectPath is null)
			await SaveProjectAsAsync();
		else
			await WriteProjectAsync(ProjectPath);
	}

	[RelayCommand]
	private async Task SaveProjectAsAsync()
	{
		var suggestion = (Project.Name ?? Strings.DefaultFileName) + ".quaremex";
		var path = await shell.PickFileToSaveAsync(Strings.SaveProject, suggestion, [ProjectFilter]);
		if (path is null)
			return;

		if (!await WriteProjectAsync(path))
			return;
		ProjectPath = path;
		OnPropertyChanged(nameof(Title));
		OnPropertyChanged(nameof(ProjectCaption));
	}

	private async Task<bool> WriteProjectAsync(string path)
	{
		try
		{
			await ProjectFile.SaveAsync(Project, path, Project.Name);
			IsSampleProject = false;
			Status = string.Format(CultureInfo.CurrentCulture, Strings.Saved, Path.GetFileName(path));
			Services.AppLog.Information("Saved project {Path}", path);
			return true;
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			Services.AppLog.Warning(ex, "Could not save project {Path}", path);
			Status = string.Format(CultureInfo.CurrentCulture, Strings.SaveFailed, ex.Message);
		}
		catch (Exception ex)
		{
			Services.AppLog.Error(ex, "Unexpected failure while saving project {Path}", path);
			Status = Services.AppLog.UnexpectedMessage(ex);
		}
		return false;
	}

	/// <summary>A full save of where the work stands, so that closing the program costs nothing.</summary>
	public void SaveSession()
	{
		try
		{
			// Autosave failures are only logged and leave Status unchanged.
			sessions.Save(new SessionState { Project = Project, ProjectPath = ProjectPath, IsSample = IsSampleProject });
		}
		catch (Exception ex)
		{
			Services.AppLog.Warning(ex, "Could not save the session");
		}
	}

	[RelayCommand]
	private async Task PasteAsync()
	{
		try
		{
			await PasteFromClipboardAsync();
		}
		catch (Exception ex)
		{
			Services.AppLog.Error(ex, "Could not paste from the clipboard");
			Status = Services.AppLog.UnexpectedMessage(ex);
		}
	}

	private async Task PasteFromClipboardAsync()
	{
		var text = await shell.ReadClipboardTextAsync();
		if (string.IsNullOrWhiteSpace(text))
		{
			Status = Strings.ClipboardEmpty;
			return;
		}

		var sheet = TableReader.ReadDelimited(text, Strings.Clipboard);
		var headerRowIndex = ColumnDetector.DetectHeaderRow(sheet.Rows);
		var plan = HierarchyDetector.Detect(sheet.Rows, headerRowIndex);
		// When the detected header index is past the last row, the mappings are detected against
		// an empty header.
		var mappings = ColumnDetector.Detect(headerRowIndex < sheet.Rows.Count ? sheet.Rows[headerRowIndex] : [], plan);

		// When no column is recognised, the text is taken as plain lines.
		if (mappings.All(mapping => mapping.Field == ImportField.Ignore))
		{
			PasteLines(sheet);
			return;
		}

		// A table is imported beneath the row in focus, as pasted lines are, or under the
		// root when nothing is in focus.
		var rootId = SelectedRow?.Item.Id ?? RootId();
		var imported = BomImporter.Import(new ImportRequest
		{
			Rows = sheet.Rows,
			Mappings = mappings,
			Plan = plan,
			HeaderRow = headerRowIndex,
			Target = Project,
			RootId = rootId,
		});

		MarkTouched();
		Recalculate();
		Status = string.Format(CultureInfo.CurrentCulture, Strings.PastedRowsAndItems, imported.UsagesCreated, imported.ItemsCreated)
			+ (imported.Notes.Count > 0 ? string.Format(CultureInfo.CurrentCulture, Strings.RemarksSuffix, imported.Notes.Count) : string.Empty);
	}

	/// <summary>Plain lines: one row each, beneath the row in focus.</summary>
	private void PasteLines(TableSheet sheet)
	{
		var parentId = SelectedRow?.Item.Id ?? RootId();
		var created = 0;

		foreach (var row in sheet.Rows)
		{
			// The cells go back together as tab columns for LineParser; blank lines are skipped and
			// not counted.
			var line = string.Join('\t', row);
			if (string.IsNullOrWhiteSpace(line))
				continue;

			var parsed = LineParser.Parse(line);

			// Reuse a catalogue item of the same code or name rather than inventing one
			// per paste; unknown lines become catalogue items too.
			var item = Project.FindItemByCode(parsed.Text)
				?? Project.Items.FirstOrDefault(candidate =>
					string.Equals(candidate.Name, parsed.Text, StringComparison.CurrentCultureIgnoreCase));
			if (item is null)
			{
				item = new Item { Name = parsed.Text, Kind = ItemKind.Part, Unit = parsed.Unit ?? "шт" };
				Project.Items.Add(item);
			}

			Project.Usages.Add(new Usage
			{
				ParentId = parentId,
				ItemId = item.Id,
				Quantity = parsed.Quantity,
				Unit = parsed.Unit ?? item.Unit,
				Order = Project.NextOrder(parentId),
			});
			created++;
		}

		MarkTouched();
		Recalculate();
		Status = string.Format(CultureInfo.CurrentCulture, Strings.PastedRows, created);
	}

	[RelayCommand]
	private async Task ImportTableAsync()
	{
		var path = await shell.PickFileToOpenAsync(Strings.ImportTable, [TableFilter]);
		if (path is null)
			return;

		IReadOnlyList<TableSheet> sheets;
		try
		{
			sheets = TableReader.Read(path);
		}
		catch (Exception ex) when (ex is IOException or InvalidOperationException)
		{
			Services.AppLog.Warning(ex, "Could not read table {Path}", path);
			Status = string.Format(CultureInfo.CurrentCulture, Strings.ReadFailed, ex.Message);
			return;
		}
		catch (Exception ex)
		{
			Services.AppLog.Error(ex, "Unexpected failure while reading table {Path}", path);
			Status = Services.AppLog.UnexpectedMessage(ex);
			return;
		}

		var choice = await shell.ShowImportWizardAsync(Path.GetFileName(path), sheets);
		if (choice is null)
			return;

		var result = BomImporter.Import(new ImportRequest
		{
			Rows = choice.Sheet.Rows,
			Mappings = choice.Mappings,
			Plan = choice.Plan,
			HeaderRow = choice.HeaderRow,
			RootName = Path.GetFileNameWithoutExtension(path),
			Target = Project,
		});

		MarkTouched();
		Recalculate();
		Status = string.Format(CultureInfo.CurrentCulture, Strings.ImportedRowsAndItems, result.UsagesCreated, result.ItemsCreated)
			+ (result.Notes.Count > 0 ? string.Format(CultureInfo.CurrentCulture, Strings.RemarksSuffix, result.Notes.Count) : string.Empty);
	}

	[RelayCommand]
	private Task ExportExcelAsync() => ExportAsync(
		Strings.ExportToExcel, ".xlsx",
		new Services.FileFilter(Strings.ExcelFileType, ["*.xlsx"]),
		path => ExcelExporter.Save(Project, Result, path, Project.Name));

	[RelayCommand]
	private Task ExportPdfAsync() => ExportAsync(
		Strings.ExportToPdf, ".pdf",
		new Services.FileFilter(Strings.PdfFileType, ["*.pdf"]),
		path => PdfExporter.Save(Project, Result, path, Project.Name));

	[RelayCommand]
	private Task ExportCsvAsync() => ExportAsync(
		Strings.ExportStructureCsv, ".csv",
		new Services.FileFilter("CSV", ["*.csv"]),
		path => CsvExporter.Save(Project, Result, path, CsvView.StructureValues));

	[RelayCommand]
	private Task ExportSummaryAsync() => ExportAsync(
		Strings.ExportSummaryCsv, Strings.SummaryFileSuffix,
		new Services.FileFilter("CSV", ["*.csv"]),
		path => CsvExporter.Save(Project, Result, path, CsvView.Summary));

	/// <summary>
	/// Asks where to save, writes the file with the given writer and reveals it.
	/// </summary>
	private async Task ExportAsync(string title, string suffix, Services.FileFilter filter, Action<string> write)
	{
		var suggestion = (Project.Name ?? Strings.DefaultFileName) + suffix;
		var path = await shell.PickFileToSaveAsync(title, suggestion, [filter]);
		if (path is null)
			return;

		try
		{
			write(path);
			Status = string.Format(CultureInfo.CurrentCulture, Strings.ExportDone, Path.GetFileName(path));
			Services.AppLog.Information("Exported {Path}", path);
			shell.RevealFile(path);
		}
		catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException)
		{
			Services.AppLog.Warning(ex, "Could not export {Path}", path);
			Status = string.Format(CultureInfo.CurrentCulture, Strings.ExportFailed, ex.Message);
		}
		catch (Exception ex)
		{
			Services.AppLog.Error(ex, "Unexpected failure while exporting {Path}", path);
			Status = Services.AppLog.UnexpectedMessage(ex);
		}
	}

	// ---- internals ----

	/// <summary>
	/// Applies edits after a short pause, so that a run of changes recalculates once.
	/// </summary>
	private void Schedule()
	{
		if (suspended)
			return;

		MarkTouched();
		// Restarting pushes the deadline back, so the recalculation runs RecalculateDelay after
		// the last change rather than the first.
		recalculateTimer.Stop();
		recalculateTimer.Start();
	}

	private void ScheduleAutosave()
	{
		autosaveTimer.Stop();
		autosaveTimer.Start();
	}

	/// <summary>
	/// Anything after a deletion other than undoing it makes the old snapshot wrong, since
	/// it replaces the whole tree rather than one of its branches.
	/// </summary>
	private void MarkTouched()
	{
		RememberDeletion(null);
		if (IsSampleProject)
			IsSampleProject = false;
	}

	private void ApplyResult()
	{
		RebuildTree();
		// The selected row may now use another item or sit elsewhere, so its places are read again.
		OnSelectedRowChanged(SelectedRow);
		RebuildCatalogue();
		RebuildGroups();
		RebuildScenario();
		RebuildSummary();
		RebuildCost();
		RebuildProblems();

		var culture = CultureInfo.CurrentCulture;
		Statistics = string.Format(culture, Strings.Statistics,
			Result.Rows.Count, Project.Items.Count, Depth(),
			ExportModel.Money(Result.Cost.Price, Result.Cost.Currency),
			ExportModel.Format(Result.Cost.LabourHours, 2));

		OnPropertyChanged(nameof(Title));
		OnPropertyChanged(nameof(ProjectCaption));
	}

	/// <summary>
	/// Levels start at zero, so a deepest level of 2 gives a depth of 3.
	/// </summary>
	private int Depth() => Result.Rows.Count == 0 ? 0 : Result.Rows.Max(row => row.Level) + 1;

	/// <summary>
	/// Keeps row objects while their structural path survives, removes rows for deleted
	/// paths and inserts rows for added paths. Ordinary recalculations update existing
	/// models in place, so selection and in-place editing are not torn down accidentally.
	/// </summary>
	private void RebuildTree()
	{
		var exists = new HashSet<TreePath>();
		var visible = new List<(BomRow Row, TreePath Path)>();
		foreach (var root in Result.Roots)
			Collect(root, TreePath.Root, exists, visible);

		// Collapsed entries for nodes that no longer exist anywhere are dropped, so that the set
		// does not grow with deleted structure. Entries for hidden nodes inside collapsed subtrees
		// are kept, because Collect still records those nodes as existing.
		collapsedPaths.IntersectWith(exists);
		var nextVisiblePaths = visible.Select(entry => entry.Path).ToList();
		// Paths are compared in visible order. When they match, every row keeps its index, so
		// TreeRows[index] lines up with visible[index].
		if (nextVisiblePaths.SequenceEqual(visiblePaths))
		{
			// Same order: update in place; the recalculation produced new calculation
			// objects for the same logical rows, so the fresh quantity and included
			// values must reach the existing view models.
			for (var index = 0; index < visible.Count; index++)
				TreeRows[index].Update(visible[index].Row);
			return;
		}

		visiblePaths = nextVisiblePaths;
		// Clearing the rows clears the grid's selection too, so the selected path is taken first.
		var selectedPath = SelectedRow?.Path;
		TreeRows.Clear();
		// Cached view models are kept only for paths that remain visible. Rows inside a subtree
		// that has just collapsed are dropped and created afresh when it opens again.
		foreach (var path in rowsByPath.Keys.Except(nextVisiblePaths).ToList())
			rowsByPath.Remove(path);

		for (var index = 0; index < visible.Count; index++)
		{
			var (calculated, path) = visible[index];
			if (rowsByPath.TryGetValue(path, out var existing))
			{
				// The path is unchanged but the calculation object is new, so keep the
				// view model and reconnect it to the fresh row.
				existing.Update(calculated);
				existing.IsExpanded = !collapsedPaths.Contains(path);
				TreeRows.Add(existing);
			}
			else
			{
				var row = new TreeRowViewModel(this, calculated, path)
				{
					IsExpanded = !collapsedPaths.Contains(path),
				};
				rowsByPath[path] = row;
				TreeRows.Add(row);
			}
		}
		SelectedRow = selectedPath is { } kept ? rowsByPath.GetValueOrDefault(kept) : null;
	}

	private void Collect(
		BomRow row,
		TreePath parentPath,
		HashSet<TreePath> existing,
		List<(BomRow Row, TreePath Path)>? visible)
	{
		// A scenario substitute has no usage, but it is still a distinct structural
		// position; its item is the identity that remains.
		var path = parentPath.Child(row.Usage?.Id ?? row.Item.Id);
		existing.Add(path);
		visible?.Add((row, path));

		// A collapsed ancestor removes the whole subtree from the control, while its
		// paths are still recorded as existing.
		var expanded = visible is not null && !collapsedPaths.Contains(path);
		foreach (var child in row.Children)
			Collect(child, path, existing, expanded ? visible : null);
	}

	public void SetExpanded(TreePath path, bool expanded)
	{
		// Remove and Add report whether the set changed, so a rebuild runs only on a real change.
		// Repeated expand or collapse notifications are cheap.
		if (expanded ? collapsedPaths.Remove(path) : collapsedPaths.Add(path))
			RebuildTree();
	}

	private void RebuildCatalogue()
	{
		var places = Project.Usages.GroupBy(usage => usage.ItemId)
			.ToDictionary(group => group.Key, group => group.Count());
		var filter = CatalogueFilter?.Trim() ?? string.Empty;
		var items = Project.Items
			.Where(item => Matches(item, filter))
			// Kind first, then code and name.
			.OrderBy(item => item.Kind)
			.ThenBy(item => item.Code, StringComparer.OrdinalIgnoreCase)
			.ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
			.ToList();

		// When the same items are shown in the same order, the rows are refreshed in place
		// so that editing one row does not rebuild the whole grid.
		if (items.SequenceEqual(Catalogue.Select(row => row.Item), ReferenceEqualityComparer.Instance))
		{
			foreach (var row in Catalogue)
			{
				row.RefreshCodeAndName();
				row.Places = places.GetValueOrDefault(row.Item.Id);
				row.GroupName = row.Item.GroupId is { } groupId ? Project.FindGroup(groupId)?.Name ?? string.Empty : string.Empty;
			}
			return;
		}

		Catalogue.Clear();
		foreach (var item in items)
			Catalogue.Add(new CatalogueRowViewModel(this, item, places.GetValueOrDefault(item.Id))
			{
				GroupName = item.GroupId is { } groupId ? Project.FindGroup(groupId)?.Name ?? string.Empty : string.Empty,
			});
	}

	/// <summary>Code or name containing the filter, ignoring case.</summary>
	private static bool Matches(Item item, string filter)
		=> filter.Length == 0
			|| item.Code.Contains(filter, StringComparison.CurrentCultureIgnoreCase)
			|| item.Name.Contains(filter, StringComparison.CurrentCultureIgnoreCase);

	private void RebuildGroups()
	{
		// When the same groups are shown in the same order, the views are reloaded in
		// place instead of being rebuilt.
		var ordered = Project.Groups.OrderBy(group => group.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
		if (ordered.SequenceEqual(Groups.Select(view => view.Group), ReferenceEqualityComparer.Instance))
		{
			foreach (var view in Groups)
				view.Reload(Project);
			return;
		}

		var selected = SelectedGroup?.Group.Id;
		Groups.Clear();
		foreach (var group in ordered)
		{
			var view = new GroupViewModel(this, group);
			view.Reload(Project);
			Groups.Add(view);
		}
		// The previous selection is kept by id. When that group is gone, the first group is
		// selected, or none when there are no groups.
		SelectedGroup = Groups.FirstOrDefault(group => group.Group.Id == selected) ?? Groups.FirstOrDefault();
	}

	private void RebuildScenario()
	{
		Scenarios.Clear();
		foreach (var scenario in Project.Scenarios)
			Scenarios.Add(scenario);

		// The assignments below raise the generated change handlers. Without the flag, each
		// handler would write the value back and call Schedule, and MarkTouched would then clear
		// the undo snapshot and queue yet another recalculation after every recalculation.
		suspended = true;
		ActiveScenario = Project.ActiveScenario;
		Batch = Project.ActiveScenario.Batch;
		LabourRate = Project.Costing.LabourRate;
		OverheadPercent = Project.Costing.OverheadPercent;
		MarkupPercent = Project.Costing.MarkupPercent;
		suspended = false;

		Choices.Clear();
		var current = Result.Cost.Price;
		foreach (var group in Project.Groups)
		{
			// The group's members that exist in the catalogue, by priority.
			var candidates = group.Members.OrderBy(member => member.Priority)
				.Select(member => Project.FindItem(member.ItemId))
				.OfType<Item>()
				.ToList();
			if (candidates.Count == 0)
				continue;

			// The current variant is the item of the first row resolved through this group. When
			// no row uses the group, the base item is taken instead.
			var selected = Result.Rows.FirstOrDefault(row => row.Resolution?.Group?.Id == group.Id)?.Item
				?? Project.FindItem(group.BaseItemId);
			// The difference between the current price and the price with the group's
			// base variant.
			var delta = selected is null
				? 0
				: current - PriceWith(group, Project.FindItem(group.BaseItemId) ?? selected);
			Choices.Add(new ChoiceViewModel(this, group, candidates, selected, delta));
		}

		ColumnList.Clear();
		foreach (var column in Project.Columns)
			ColumnList.Add(column);
	}

	/// <summary>
	/// The price of the project with the given variant chosen for the group, under an
	/// otherwise unchanged scenario.
	/// </summary>
	private decimal PriceWith(SubstitutionGroup group, Item variant)
	{
		var scenario = Project.ActiveScenario.Clone();
		scenario.GroupChoices[group.Id] = variant.Id;
		return BomCalculator.Calculate(Project, scenario).Cost.Price;
	}

	private void RebuildSummary()
	{
		SummaryLines.Clear();
		foreach (var row in Result.Summary)
			SummaryLines.Add(new SummaryLine(
				row.Item.Code,
				row.Item.Name,
				ExportModel.KindName(row.Item.Kind),
				ExportModel.Format(row.Quantity, 3),
				Units.Shown(row.Unit),
				ExportModel.Format(row.Price, 2),
				ExportModel.Format(row.Amount, 2),
				row.Places));
	}

	private void RebuildCost()
	{
		CostLines.Clear();
		foreach (var (label, value, isStrong) in ExportModel.CostRows(Result.Cost, Project.Costing))
			CostLines.Add(new CostLine(label, value, isStrong));
	}

	/// <summary>Validation remarks followed by calculation notes.</summary>
	private void RebuildProblems()
	{
		Problems.Clear();
		foreach (var issue in BomValidator.Validate(Project).Concat(Result.Issues))
			Problems.Add((issue.Severity == IssueSeverity.Error ? "✕ " : "⚠ ") + issue.Message);

		OnPropertyChanged(nameof(HasProblems));
		Status = Problems.Count == 0 ? Strings.Ready : string.Format(CultureInfo.CurrentCulture, Strings.RemarksCount, Problems.Count);
	}

	public void ChooseVariant(Usage usage, Item variant)
	{
		var scenario = Project.ActiveScenario;
		// For an ungrouped usage, choosing its own item removes the override rather than storing
		// it. A usage in a group always keeps an explicit entry, even for its own item.
		if (variant.Id == usage.ItemId && usage.GroupId is null)
			scenario.UsageChoices.Remove(usage.Id);
		else
			scenario.UsageChoices[usage.Id] = variant.Id;
		Schedule();
	}

	public void ChooseForGroup(SubstitutionGroup group, Item variant)
	{
		Project.ActiveScenario.GroupChoices[group.Id] = variant.Id;
		Schedule();
	}

	/// <summary>
	/// Places are shown once each. When the item is used nowhere, a single placeholder line is
	/// shown.
	/// </summary>
	private IEnumerable<string> WhereUsedFor(Guid itemId)
		=> Quaremex.Calculation.WhereUsed.Find(Project, itemId).Select(place => place.Display).Distinct().DefaultIfEmpty(Strings.WhereUsedNowhere);

	partial void OnSelectedRowChanged(TreeRowViewModel? value)
	{
		WhereUsed.Clear();
		if (value is null)
		{
			WhereUsedTitle = Strings.WhereUsed;
			return;
		}

		WhereUsedTitle = string.Format(CultureInfo.CurrentCulture, Strings.WhereUsedTitle, value.Item.Display);
		foreach (var place in WhereUsedFor(value.Item.Id))
			WhereUsed.Add(place);
	}

	/// <summary>
	/// Filtering only rebuilds the catalogue rows and does not recalculate.
	/// </summary>
	partial void OnCatalogueFilterChanged(string value) => RebuildCatalogue();

	partial void OnActiveScenarioChanged(Scenario? value)
	{
		if (suspended || value is null)
			return;

		Project.ActiveScenarioId = value.Id;
		Schedule();
	}

	partial void OnBatchChanged(decimal value)
	{
		if (suspended)
			return;

		// A batch of zero or less is stored as 1. The field keeps the typed value until the
		// scheduled recalculation refills it from the scenario.
		Project.ActiveScenario.Batch = value <= 0 ? 1 : value;
		Schedule();
	}

	partial void OnLabourRateChanged(decimal value)
	{
		if (suspended)
			return;

		Project.Costing.LabourRate = value;
		Schedule();
	}

	partial void OnOverheadPercentChanged(decimal value)
	{
		if (suspended)
			return;

		Project.Costing.OverheadPercent = value;
		Schedule();
	}

	partial void OnMarkupPercentChanged(decimal value)
	{
		if (suspended)
			return;

		Project.Costing.MarkupPercent = value;
		Schedule();
	}

	/// <summary>Raised after a line is added, so that the view can open it for editing.</summary>
	public event EventHandler<TreeRowViewModel>? RowEditRequested;

	[RelayCommand]
	private void AddSibling()
	{
		// When the selected row is a root, which has no usage, the new line goes beneath it
		// instead of beside it.
		var parent = SelectedRow?.Usage?.ParentId ?? SelectedRow?.Item.Id ?? RootId();
		AddLine(parent);
	}

	[RelayCommand]
	private void AddChild()
	{
		var parent = SelectedRow?.Item.Id ?? RootId();
		// The selected node is opened so that the new line is visible. Otherwise the lookup after
		// recalculation finds no row and no edit is requested.
		if (SelectedRow is { } selected)
			collapsedPaths.Remove(selected.Path);
		AddLine(parent);
	}

	private void AddLine(Guid parentId)
	{
		var item = new Item { Name = Strings.NewItem, Kind = ItemKind.Part };
		Project.Items.Add(item);
		var usage = new Usage
		{
			ParentId = parentId,
			ItemId = item.Id,
			Unit = item.Unit,
			Order = Project.NextOrder(parentId),
		};
		Project.Usages.Add(usage);
		MarkTouched();
		Recalculate();
		SelectedRow = TreeRows.FirstOrDefault(row => row.Usage?.Id == usage.Id);
		if (SelectedRow is { } added)
			RowEditRequested?.Invoke(this, added);
	}

	[RelayCommand]
	private void DeleteRow() => DeleteStructureRow(SelectedRow!);

	private bool CanChangeStructureRow(TreeRowViewModel? row)
		=> row?.Usage is { } usage && Project.Usages.Contains(usage);

	[RelayCommand]
	private async Task CopyQuantityExplanationAsync()
	{
		if (SelectedRow?.QuantityExplanation is not { Length: > 0 } explanation)
			return;

		try
		{
			await shell.WriteClipboardTextAsync(explanation);
			Status = Strings.BreakdownCopied;
		}
		catch (Exception ex)
		{
			Services.AppLog.Error(ex, "Could not write the quantity explanation to the clipboard");
			Status = Services.AppLog.UnexpectedMessage(ex);
		}
	}
}
