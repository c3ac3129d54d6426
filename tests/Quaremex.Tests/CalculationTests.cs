/*
 * Checks the calculation layer against the sample project: quantities, rollups and costing from
 * BomCalculator, substitution from SubstitutionResolver, the formula language, formula columns,
 * validation, cycles and where-used lookups. Most tests build a fresh SampleProject, change one
 * thing and recalculate, so every expected figure traces back to the sample's data. The formula
 * tests use the small Row context at the bottom instead.
 */
using Quaremex.Calculation;
using Quaremex.Calculation.Formulas;
using Quaremex.Domain;
using Xunit;

namespace Quaremex.Tests;

public sealed class CalculationTests
{
    /// <summary>
    /// Uses a price as a handle on a sample item; Single throws unless exactly one item has that
    /// price.
    /// </summary>
    private static Item ByPrice(BomProject project, decimal price) => project.Items.Single(item => item.Price == price);

    [Fact]
    public void SampleProjectCalculatesQuantitiesRollupsAndCost()
    {
        var project = SampleProject.Create();
        var result = BomCalculator.Calculate(project);

        var pump = Assert.Single(result.Roots);
        var (body, bracket, drive, paint) = (pump.Children[0], pump.Children[1], pump.Children[2], pump.Children[3]);
        // The root's total is the batch of 10, and each level below multiplies in its usage
        // quantity, so two brackets a pump give 20.
        Assert.Equal(10m, pump.TotalQuantity);
        Assert.Equal(20m, bracket.TotalQuantity);
        Assert.Equal(25.2m, body.Children[1].TotalQuantity);
        Assert.Equal(124m, body.Children[2].TotalQuantity);
        Assert.Equal(39.96m, bracket.Children[0].TotalQuantity);
        Assert.Equal(6m, paint.TotalQuantity);
        // 8 bolts a bracket, 2 brackets a pump, batch 10: 160, bought in packs of 100.
        var bolts = bracket.Children[2];
        // BeforeRounding keeps the exact need; TotalQuantity is the figure rounded up to the pack
        // size.
        Assert.Equal(160m, bolts.Quantity!.BeforeRounding);
        Assert.Equal(200m, bolts.TotalQuantity);
        Assert.True(bolts.Quantity.WholeUnitsOnly);

        // The motor is the only drive row resolved through a group: its Item is the 29800 variant,
        // while Specified keeps the 32400 item the usage names.
        var motor = Assert.Single(drive.Children, row => row.Resolution?.Group is not null);
        Assert.Equal(29800m, motor.Item.Price);
        Assert.Equal(32400m, motor.Specified.Price);
        Assert.Equal(SubstitutionOrigin.GroupRule, motor.Resolution!.Origin);

        Assert.Equal(412016m, body.Value(ColumnDefinition.AmountKey));
        // The pump's amount is its materials plus purchased parts: 6973.44 + 753400 = 760373.44.
        Assert.Equal(760373.44m, pump.Value(ColumnDefinition.AmountKey));
        Assert.Equal(148m, pump.Value(ColumnDefinition.LabourKey));
        Assert.Contains(result.Summary, row => row.Item.Id == motor.Item.Id && row.Quantity == 10m && row.Amount == 298000m);

        var cost = result.Cost;
        // The figures tie together: 125800 / 148 hours is 850 an hour, overhead 22644 is 18% of
        // labour cost, markup is 25% of 760373.44 + 125800 + 22644, the price adds all four, and
        // the price per unit divides it by the batch of 10.
        Assert.Equal(6973.44m, cost.Materials);
        Assert.Equal(753400m, cost.Purchased);
        Assert.Equal(148m, cost.LabourHours);
        Assert.Equal(125800m, cost.LabourCost);
        Assert.Equal(22644m, cost.Overhead);
        Assert.Equal(227204.36m, cost.Markup);
        Assert.Equal(1136021.80m, cost.Price);
        Assert.Equal(113602.18m, cost.PricePerUnit);

        // On a direct-cost base the same 18% applies to 760373.44 + 125800 = 886173.44, giving
        // 159511.2192.
        project.Costing.OverheadBase = OverheadBase.DirectCost;
        Assert.Equal(159511.2192m, BomCalculator.Calculate(project).Cost.Overhead);

        // A part with no price leaves a gap in the amount; an assembly with nothing under it needs none.
        ByPrice(project, 41000m).Price = null;
        var empty = new Item { Name = "Empty", Kind = ItemKind.Assembly };
        project.Items.Add(empty);
        project.Usages.Add(new Usage { ParentId = pump.Item.Id, ItemId = empty.Id });
        var rows = BomCalculator.Calculate(project).Rows;
        Assert.Contains(ColumnDefinition.AmountKey, rows.Single(row => row.Item.Id == body.Children[0].Item.Id).Incomplete);
        Assert.DoesNotContain(ColumnDefinition.AmountKey, rows.Single(row => row.Item == empty).Incomplete);
    }

    /// <summary>
    /// Traced: 2 × 10 = 20 with 5% scrap and 3 setup reaches 24 or a little more and goes up to the
    /// multiple of 5, 25; 2.1 × 3 = 6.3 goes up to 7 whole units; 21 goes to the multiple 22.5 and
    /// then to 23, so the whole-unit ceiling is taken after the multiple.
    /// </summary>
    [Theory]
    [InlineData(2, 10, 0.05, 3, 5, false, 25)]
    [InlineData(2.1, 3, 0, 0, 0, true, 7)]
    [InlineData(21, 1, 0, 0, 2.5, true, 23)]
    public void RequiredQuantityAddsScrapAndSetupThenRounds(
        double perParent, double parents, double scrap, double setup, double multiple, bool whole, double expected)
    {
        var breakdown = QuantityMath.Compute((decimal)perParent, (decimal)parents, (decimal)scrap, (decimal)setup, (decimal)multiple, whole);
        Assert.Equal((decimal)expected, breakdown.Required);
    }

    /// <summary>
    /// The 41200 variant is given priority -1 first, so the Priority rule picks it, MinimumPrice
    /// picks 29800 and Availability falls back to the base at 32400; a group choice beats the rule
    /// and a usage choice beats both.
    /// </summary>
    [Theory]
    [InlineData(SubstitutionRule.MinimumPrice, false, false, 29800, SubstitutionOrigin.GroupRule)]
    [InlineData(SubstitutionRule.Priority, false, false, 41200, SubstitutionOrigin.GroupRule)]
    [InlineData(SubstitutionRule.Availability, false, false, 32400, SubstitutionOrigin.GroupBase)]
    [InlineData(SubstitutionRule.MinimumPrice, true, false, 41200, SubstitutionOrigin.GroupChoice)]
    [InlineData(SubstitutionRule.MinimumPrice, true, true, 32400, SubstitutionOrigin.UsageChoice)]
    public void SubstitutionTakesUsageChoiceThenGroupChoiceThenRuleThenBase(
        SubstitutionRule rule, bool groupChoice, bool usageChoice, double price, SubstitutionOrigin origin)
    {
        var project = SampleProject.Create();
        var group = project.Groups.Single(candidate => candidate.Rule == SubstitutionRule.MinimumPrice);
        var usage = project.Usages.Single(candidate => candidate.GroupId == group.Id);
        var weg = ByPrice(project, 41200m);
        group.Rule = rule;
        group.Find(weg.Id)!.Priority = -1;
        if (groupChoice) project.ActiveScenario.GroupChoices[group.Id] = weg.Id;
        if (usageChoice) project.ActiveScenario.UsageChoices[usage.Id] = ByPrice(project, 32400m).Id;

        var resolution = SubstitutionResolver.Resolve(project, usage, project.ActiveScenario);

        Assert.Equal((decimal)price, resolution.Effective.Price);
        Assert.Equal(origin, resolution.Origin);
    }

    /// <summary>
    /// Worked against Row, where a is 10 and both sum_children(a) and rollup(a) are 20.
    /// round(2.345, 2) giving 2.35 shows midpoints go away from zero, IF shows names ignore case,
    /// and empty anywhere but coalesce makes the result null, not zero.
    /// </summary>
    [Theory]
    [InlineData("2 + 3 * 4", 14.0)]
    [InlineData("(2 + 3) * 4", 20.0)]
    [InlineData("10 - 3 - 2", 5.0)]
    [InlineData("-2 * -3", 6.0)]
    [InlineData("a / 4", 2.5)]
    [InlineData("a / rollup(a)", 0.5)]
    [InlineData("if(a > 5, a, 0)", 10.0)]
    [InlineData("IF(a <> 10, 1, 2)", 2.0)]
    [InlineData("min(a, 3, 7) + max(1, a)", 13.0)]
    [InlineData("round(2.345, 2)", 2.35)]
    [InlineData("ceil(2.1) + floor(2.9) + abs(-1)", 6.0)]
    [InlineData("coalesce(empty, a)", 10.0)]
    [InlineData("rollup(a) + sum_children(a)", 40.0)]
    [InlineData("a * empty", null)]
    [InlineData("max(a, empty)", null)]
    [InlineData("if(empty, 1, 2)", null)]
    public void FormulasKeepPrecedenceFunctionsAndEmptyValues(string formula, double? expected)
        => Assert.Equal((decimal?)expected, FormulaEvaluator.Compile(formula).Evaluate(new Row()));

    /// <summary>
    /// Parse errors and evaluation errors alike, such as a / (a - 10) dividing by zero, must
    /// surface as FormulaException.
    /// </summary>
    [Theory]
    [InlineData(" ")]
    [InlineData("2 +")]
    [InlineData("(2")]
    [InlineData("2 3")]
    [InlineData("a # 1")]
    [InlineData("foo(1)")]
    [InlineData("round(1, 2, 3)")]
    [InlineData("if(1, 2)")]
    [InlineData("a / (a - 10)")]
    [InlineData("sum_children(a + 1)")]
    public void BrokenFormulasThrowWithAMessage(string formula)
    {
        var error = Assert.Throws<FormulaException>(() => FormulaEvaluator.Compile(formula).Evaluate(new Row()));
        // Exception's default message names the type, so this fails unless the code supplies its
        // own text.
        Assert.DoesNotContain(nameof(FormulaException), error.Message);
    }

    [Fact]
    public void FormulaColumnsFollowTheirDependenciesAndLoopsAreReported()
    {
        var project = SampleProject.Create();
        // Double is listed before Triple yet reads it, so columns are evaluated in dependency
        // order: 29800 × 3 = 89400, then / 3 × 2 = 59600.
        project.Columns.Add(new ColumnDefinition { Key = "double", Name = "Double", Formula = "triple / 3 * 2" });
        project.Columns.Add(new ColumnDefinition { Key = "triple", Name = "Triple", Formula = "price * 3" });
        project.Columns.Add(new ColumnDefinition { Key = "a", Name = "A", Formula = "b + 1" });
        project.Columns.Add(new ColumnDefinition { Key = "b", Name = "B", Formula = "a + 1" });
        project.Columns.Add(new ColumnDefinition { Key = "bad", Name = "Bad", Formula = "price +" });

        var result = BomCalculator.Calculate(project);

        var motor = result.Rows.Single(row => row.Item.Price == 29800m);
        Assert.Equal(59600m, motor.Value("double"));
        // The A–B loop and the unparsable Bad are left empty and each reported once, under the
        // column's name rather than its key.
        Assert.Null(motor.Value("a"));
        Assert.Null(motor.Value("bad"));
        Assert.Equal(new[] { "A", "B", "Bad" },
            result.Issues.Where(issue => issue.Kind == IssueKind.BrokenFormula).Select(issue => issue.Subject).Order());
    }

    [Fact]
    public void ValidatorRemarksOnCodesGroupsAndBrokenLinks()
    {
        var project = SampleProject.Create();
        Assert.Empty(BomValidator.Validate(project));
        var pump = project.Roots()[0];
        // A lower-cased code with a trailing space still counts as a duplicate, so the comparison
        // ignores case and that space.
        var copy = new Item { Code = pump.Code.ToLowerInvariant() + " " };
        project.Items.Add(copy);
        project.Groups.Add(new SubstitutionGroup { Name = "Empty" });
        project.Groups.Add(new SubstitutionGroup { Name = "No base", BaseItemId = Guid.NewGuid(), Members = { new GroupMember { ItemId = pump.Id } } });
        project.Groups.Add(new SubstitutionGroup
        {
            Name = "Outside",
            BaseItemId = pump.Id,
            Members = { new GroupMember { ItemId = copy.Id }, new GroupMember { ItemId = Guid.NewGuid() } }
        });
        project.Usages.Add(new Usage { ParentId = Guid.NewGuid(), ItemId = Guid.NewGuid() });

        var issues = BomValidator.Validate(project);

        // The list fixes the kinds and the order of the report; a base outside its members is an
        // error for "No base" and only a warning for "Outside", and the unknown ids give three
        // missing-item remarks.
        Assert.Equal(new[]
        {
            (IssueKind.DuplicateCode, IssueSeverity.Warning),
            (IssueKind.EmptyGroup, IssueSeverity.Warning),
            (IssueKind.BaseOutsideGroup, IssueSeverity.Error),
            (IssueKind.BaseOutsideGroup, IssueSeverity.Warning),
            (IssueKind.MissingItem, IssueSeverity.Warning),
            (IssueKind.MissingItem, IssueSeverity.Error),
            (IssueKind.MissingItem, IssueSeverity.Error),
        }, issues.Select(issue => (issue.Kind, issue.Severity)));
        Assert.Contains("Outside", issues[3].Message);
    }

    [Fact]
    public void CyclesAreRefusedBeforehandAndMarkedWhenPresent()
    {
        var project = SampleProject.Create();
        var pump = project.Roots()[0];
        var body = project.ChildrenOf(pump.Id).First().ItemId;
        var casting = project.ChildrenOf(body).First().ItemId;

        // The parent comes first: putting the pump under its own casting, or under itself, would
        // loop, while putting the casting straight under the pump only adds a second path.
        Assert.True(BomValidator.WouldCreateCycle(project, casting, pump.Id));
        Assert.True(BomValidator.WouldCreateCycle(project, pump.Id, pump.Id));
        Assert.False(BomValidator.WouldCreateCycle(project, pump.Id, casting));

        // Once a loop is in the data, calculation still finishes: the repeated pump becomes a leaf
        // marked IsCycle and an error issue is raised.
        project.Usages.Add(new Usage { ParentId = casting, ItemId = pump.Id });
        var result = BomCalculator.Calculate(project);

        var cycle = Assert.Single(result.Rows, row => row.IsCycle);
        Assert.Equal(pump.Id, cycle.Item.Id);
        Assert.True(cycle.IsLeaf);
        Assert.Contains(result.Issues, issue => issue.Kind == IssueKind.Cycle && issue.Severity == IssueSeverity.Error);
    }

    [Fact]
    public void WhereUsedFollowsUsagesAndGroupsUpToTheProduct()
    {
        var project = SampleProject.Create();
        var pump = project.Roots()[0];
        var din = ByPrice(project, 14.5m);

        var place = Assert.Single(WhereUsed.Find(project, din.Id));

        // Path runs from the product down to the direct parent, and Display joins their displays
        // with an arrow.
        Assert.Equal(new[] { pump.Id, place.Parent.Id }, place.Path.Select(item => item.Id));
        Assert.Equal($"{pump.Display} → {place.Parent.Display}", place.Display);
        Assert.True(WhereUsed.IsUsed(project, din.Id));
        var spare = new Item();
        project.Items.Add(spare);
        Assert.False(WhereUsed.IsUsed(project, spare.Id));
        Assert.Empty(WhereUsed.Find(project, spare.Id));
    }

    /// <summary>A row where a is 10 and its children's a add up to 20.</summary>
    private sealed class Row : IFormulaContext
    {
        /// <summary>
        /// Any other name reads as empty, which the empty operand in the formula tests relies on.
        /// </summary>
        public decimal? Value(string name) => name == "a" ? 10m : null;

        public decimal? SumChildren(string columnKey) => columnKey == "a" ? 20m : null;

        public decimal? Rollup(string columnKey) => SumChildren(columnKey);
    }
}
