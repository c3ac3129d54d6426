namespace Quaremex.Domain;

/// <summary>
/// Builds a small pump assembly that exercises nested assemblies, materials with scrap, operations,
/// rounding multiples and both substitution rules.
/// </summary>
public static class SampleProject
{
    public static BomProject Create()
    {
        var project = new BomProject { Name = "Насос НД-40" };
        var body = Add(project, "НД-40", "Насос НД-40", ItemKind.Assembly);
        var shell = Add(project, "40.01", "Корпус", ItemKind.Assembly);
        var bracket = Add(project, "40.02", "Кронштейн", ItemKind.Assembly);
        var drive = Add(project, "40.03", "Привод", ItemKind.Assembly);
        var castShell = Add(project, "40.01.1", "Отливка корпуса", ItemKind.Part, "шт", 41000m);
        var rod = Add(project, "ПР-20", "Пруток Ø40 ст.20", ItemKind.Material, "кг", 80m);
        var millShell = Add(project, "ОП-01", "Обработка корпуса", ItemKind.Operation, "ч", null, 1m);
        var sheet = Add(project, "ЛТ-04", "Лист 4 ст.3", ItemKind.Material, "кг", 64m);
        var weldBracket = Add(project, "ОП-02", "Сварка кронштейна", ItemKind.Operation, "ч", null, 1m);
        var coupling = Add(project, "МФ-02", "Муфта МУВП-2", ItemKind.Purchased, "шт", 4300m);
        var paint = Add(project, "ПФ-115", "Краска ПФ-115", ItemKind.Material, "кг", 400m);
        var boltM8 = Add(project, "КР-0801", "Болт М8×40 ГОСТ 7798", ItemKind.Standard, "шт", 12m);
        var boltDin = Add(project, "КР-0802", "Болт М8×40 DIN 933", ItemKind.Standard, "шт", 14.5m);
        var motorA = Add(project, "ДВ-001", "Двигатель АИР80В4 1,5 кВт", ItemKind.Purchased, "шт", 32400m);
        var motorB = Add(project, "ДВ-002", "Двигатель 5АИ80В4 1,5 кВт", ItemKind.Purchased, "шт", 29800m);
        var motorC = Add(project, "ДВ-003", "Двигатель WEG W22 1.5", ItemKind.Purchased, "шт", 41200m);
        // Members are listed with factor 1 and ascending priority; the base item is also a member.
        var boltGroup = Group(project, "Болт М8×40", boltM8, SubstitutionRule.Base, (boltM8, 1m, 0), (boltDin, 1m, 1));
        var motorGroup = Group(project, "Двигатель 1,5 кВт", motorA, SubstitutionRule.MinimumPrice, (motorA, 1m, 0), (motorB, 1m, 1), (motorC, 1m, 2));
        Use(project, body, shell);
        Use(project, body, bracket, 2m);
        Use(project, body, drive);
        Use(project, body, paint, 0.6m, "кг");
        Use(project, shell, castShell);
        Use(project, shell, rod, 2.4m, "кг", 0.05m);
        Use(project, shell, millShell, 12.4m);
        Use(project, bracket, sheet, 1.85m, "кг", 0.08m);
        Use(project, bracket, weldBracket, 1.2m);
        // Eight bolts per bracket are rounded up to packs of 100 via the rounding multiple.
        var boltLine = Use(project, bracket, boltM8, 8m, multiple: 100m);
        // The line joins the group only through GroupId, so scenarios can swap it for another
        // member.
        boltLine.GroupId = boltGroup.Id;
        var motorLine = Use(project, drive, motorA, 1m);
        motorLine.GroupId = motorGroup.Id;
        Use(project, drive, coupling);
        // Pinning keeps the pump listed as a root even if it is later used inside another
        // assembly.
        project.PinnedRoots.Add(body.Id);
        // Set explicitly so the active scenario does not rely on the first-scenario fallback.
        project.ActiveScenarioId = project.Scenarios[0].Id;
        project.Scenarios[0].Batch = 10m;
        return project;
    }

    private static Item Add(BomProject project, string code, string name, ItemKind kind, string unit = "шт",
        decimal? price = null, decimal? time = null)
    {
        var item = new Item { Code = code, Name = name, Kind = kind, Unit = unit, Price = price, TimePerUnit = time };
        project.Items.Add(item);
        return item;
    }

    /// <summary>
    /// Each member's item also gets GroupId, so every item points back to its group.
    /// </summary>
    private static SubstitutionGroup Group(BomProject project, string name, Item baseItem,
        SubstitutionRule rule, params (Item Item, decimal Factor, int Priority)[] members)
    {
        var group = new SubstitutionGroup { Name = name, BaseItemId = baseItem.Id, Rule = rule };
        foreach (var member in members)
        {
            group.Members.Add(new GroupMember { ItemId = member.Item.Id, Factor = member.Factor, Priority = member.Priority });
            member.Item.GroupId = group.Id;
        }
        project.Groups.Add(group);
        return group;
    }

    /// <summary>
    /// Order comes from NextOrder, so lines keep the sequence in which they were added for each
    /// parent.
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
