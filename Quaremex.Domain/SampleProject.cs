/*
 * Builds a demonstration pump assembly from four assemblies, materials, work, purchased and
 * standard items. Create calls its helpers in a fixed order: Add registers items, Group builds
 * substitution groups and stamps each member item's GroupId, and Use creates usages. Items must
 * exist before groups and usages take their ids. Because Use reads NextOrder before adding,
 * siblings receive orders 0, 1, 2 in call order. It finishes by pinning the pump, making the first
 * scenario active and setting its batch to 10.
 */
using Quaremex.Domain.Resources;

namespace Quaremex.Domain;

/// <summary>Демонстрационный проект: насос с корпусом, кронштейном и приводом.</summary>
public static class SampleProject
{
    public static BomProject Create()
    {
        // The initializer replaces the default name set by BomProject.
        var project = new BomProject { Name = Strings.SamplePump };

        var pump = Add(project, Strings.SampleCodePump, Strings.SamplePump, ItemKind.Assembly);
        var body = Add(project, "40.01", Strings.SampleBody, ItemKind.Assembly);
        var bracket = Add(project, "40.02", Strings.SampleBracket, ItemKind.Assembly);
        var drive = Add(project, "40.03", Strings.SampleDrive, ItemKind.Assembly);
        // Named price skips unit, so the casting keeps the default "шт".
        var casting = Add(project, "40.01.1", Strings.SampleCasting, ItemKind.Part, price: 41000m);
        // Positional arguments: unit "кг" and price 80 per kilogram.
        var bar = Add(project, Strings.SampleCodeBar, Strings.SampleBar, ItemKind.Material, "кг", 80m);
        // Work items carry time instead of price: one hour per hour of usage.
        var machining = Add(project, Strings.SampleCodeMachining, Strings.SampleMachining, ItemKind.Work, "ч", time: 1m);
        var sheet = Add(project, Strings.SampleCodeSheet, Strings.SampleSheet, ItemKind.Material, "кг", 64m);
        var welding = Add(project, Strings.SampleCodeWelding, Strings.SampleWelding, ItemKind.Work, "ч", time: 1m);
        var coupling = Add(project, Strings.SampleCodeCoupling, Strings.SampleCoupling, ItemKind.Purchased, price: 4300m);
        var paint = Add(project, Strings.SampleCodePaint, Strings.SamplePaint, ItemKind.Material, "кг", 400m);
        var boltGost = Add(project, Strings.SampleCodeBoltGost, Strings.SampleBoltGost, ItemKind.Standard, price: 12m);
        var boltDin = Add(project, Strings.SampleCodeBoltDin, Strings.SampleBoltDin, ItemKind.Standard, price: 14.5m);
        var motorAir = Add(project, Strings.SampleCodeMotorAir, Strings.SampleMotorAir, ItemKind.Purchased, price: 32400m);
        var motor5Ai = Add(project, Strings.SampleCodeMotor5Ai, Strings.SampleMotor5Ai, ItemKind.Purchased, price: 29800m);
        var motorWeg = Add(project, Strings.SampleCodeMotorWeg, Strings.SampleMotorWeg, ItemKind.Purchased, price: 41200m);

        // Both bolts get factor 1; priorities 0 and 1 follow list order, with the GOST bolt as
        // base.
        var boltGroup = Group(project, Strings.SampleBoltGroup, boltGost, SubstitutionRule.Base,
            (boltGost, 1m, 0),
            (boltDin, 1m, 1));
        // Three motor members priced 32400, 29800 and 41200, with the base motor at priority 0.
        var motorGroup = Group(project, Strings.SampleMotorGroup, motorAir, SubstitutionRule.MinimumPrice,
            (motorAir, 1m, 0),
            (motor5Ai, 1m, 1),
            (motorWeg, 1m, 2));

        // Pump children get orders 0 to 3: body, bracket (quantity 2), drive, paint.
        Use(project, pump, body);
        Use(project, pump, bracket, 2m);
        Use(project, pump, drive);
        Use(project, pump, paint, 0.6m, "кг");
        Use(project, body, casting);
        // 2.4 kg of bar with a scrap fraction of 0.05.
        Use(project, body, bar, 2.4m, "кг", 0.05m);
        Use(project, body, machining, 12.4m, "ч");
        Use(project, bracket, sheet, 1.85m, "кг", 0.08m);
        Use(project, bracket, welding, 1.2m, "ч");
        // Eight bolts with a rounding multiple of 100; the returned usage is tied to the bolt
        // group after creation.
        Use(project, bracket, boltGost, 8m, multiple: 100m).GroupId = boltGroup.Id;
        Use(project, drive, motorAir).GroupId = motorGroup.Id;
        Use(project, drive, coupling);

        // The pump already qualifies as a derived root; Roots skips the duplicate pin.
        project.PinnedRoots.Add(pump.Id);
        // The id is set explicitly so the active scenario does not depend on the fallback.
        project.ActiveScenarioId = project.Scenarios[0].Id;
        project.Scenarios[0].Batch = 10m;
        return project;
    }

    /// <summary>
    /// Unit defaults to pieces; price and time stay null unless given.
    /// </summary>
    private static Item Add(BomProject project, string code, string name, ItemKind kind,
        string unit = "шт", decimal? price = null, decimal? time = null)
    {
        var item = new Item
        {
            Code = code,
            Name = name,
            Kind = kind,
            Unit = unit,
            Price = price,
            TimePerUnit = time
        };
        project.Items.Add(item);
        return item;
    }

    private static SubstitutionGroup Group(BomProject project, string name, Item baseItem, SubstitutionRule rule,
        params (Item Item, decimal Factor, int Priority)[] members)
    {
        var group = new SubstitutionGroup
        {
            Name = name,
            BaseItemId = baseItem.Id,
            Rule = rule
        };

        foreach (var (item, factor, priority) in members)
        {
            group.Members.Add(new GroupMember { ItemId = item.Id, Factor = factor, Priority = priority });
            // Each member item records its group; a later call for the same item would overwrite
            // this.
            item.GroupId = group.Id;
        }

        project.Groups.Add(group);
        return group;
    }

    /// <summary>
    /// A null unit falls back to the item's own unit.
    /// </summary>
    private static Usage Use(BomProject project, Item parent, Item item, decimal quantity = 1m,
        string? unit = null, decimal scrap = 0m, decimal? multiple = null)
    {
        var usage = new Usage
        {
            ParentId = parent.Id,
            ItemId = item.Id,
            Quantity = quantity,
            Unit = unit ?? item.Unit,
            ScrapFraction = scrap,
            RoundingMultiple = multiple,
            Order = project.NextOrder(parent.Id)
        };
        project.Usages.Add(usage);
        return usage;
    }
}
