using System;
using System.Collections.Generic;
using System.Linq;

namespace Quaremex.Domain;

/// <summary>
/// One line of a parts list: "this assembly uses this item."
/// The same item may appear under the same parent more than once (e.g. two different setups with
/// different quantities), so identity is the Id, not the (Parent, Item) pair.
/// </summary>
public sealed class Usage
{
    public Guid Id { get; init; } = Guid.NewGuid();

    /// <summary>
    /// A line cannot be created without naming its parent and its item.
    /// </summary>
    public required Guid ParentId { get; set; }

    public required Guid ItemId { get; set; }

    /// <summary>Quantity per single parent. Never null: this is the engineering number.</summary>
    public decimal Quantity { get; set; } = 1m;

    /// <summary>Unit of <see cref="Quantity"/>, e.g. "шт", "кг", "м". Independent of item's own unit so the same item can be listed per-metre here and per-piece there.</summary>
    public string Unit { get; set; } = "шт";

    /// <summary>Scrap/shrinkage fraction, 0..1 (0.03 means 3% extra material). A presentation multiplier on the gross quantity, not part of the engineering Quantity.</summary>
    public decimal ScrapFraction { get; set; }

    /// <summary>Packaging/minimum-order rounding, e.g. 10 for "buy in batches of 10". Null means no rounding.</summary>
    public decimal? RoundingMultiple { get; set; }

    public decimal SetupQuantity { get; set; }

    public string? Position { get; set; }

    public string? RefDes { get; set; }

    public string? Note { get; set; }

    /// <summary>A between-level (phantom) link, traversed through but not a real design object, and not a real assembly parent.</summary>
    public bool IsPhantom { get; set; }

    public bool IsOptional { get; set; }

    public bool ExcludeFromCost { get; set; }

    public Guid? GroupId { get; set; }

    /// <summary>
    /// The list starts empty rather than null, and Clone gives each copy its own list.
    /// </summary>
    public List<Guid> LocalSubstitutes { get; init; } = new();

    public int Order { get; set; }

    /// <summary>
    /// Without an id the copy keeps this line's Id and stands for the same line; pass a fresh id to
    /// add it as a separate line. LocalSubstitutes gets a new list, so adding to or removing from
    /// the copy leaves the original unchanged.
    /// </summary>
    public Usage Clone(Guid? id = null)
        => new()
        {
            Id = id ?? Id,
            ParentId = ParentId,
            ItemId = ItemId,
            Quantity = Quantity,
            Unit = Unit,
            ScrapFraction = ScrapFraction,
            RoundingMultiple = RoundingMultiple,
            SetupQuantity = SetupQuantity,
            Position = Position,
            RefDes = RefDes,
            Note = Note,
            IsPhantom = IsPhantom,
            IsOptional = IsOptional,
            ExcludeFromCost = ExcludeFromCost,
            GroupId = GroupId,
            LocalSubstitutes = LocalSubstitutes.ToList(),
            Order = Order,
        };
}
