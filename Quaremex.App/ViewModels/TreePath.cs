using System;

namespace Quaremex.App.ViewModels;

/// <summary>
/// The path of a project-tree node — the chain of usage ids (a product's item id first) joined by
/// <c>/</c>, e.g. <c>&lt;product&gt;/&lt;usage&gt;</c>. A node's path changes
/// when one of its ancestors is re-parented (Indent or Outdent).
/// </summary>
public readonly struct TreePath : IEquatable<TreePath>
{
    /// <summary>The root path — the level that holds the products.</summary>
    public static TreePath Root { get; } = new(string.Empty);

    /// <summary>
    /// Guids print with hyphens only, so this character never occurs inside a segment.
    /// </summary>
    private const char Separator = '/';

    private readonly string _value;

    private TreePath(string value) => _value = value;

    /// <summary>The path text (empty for <see cref="Root"/>).</summary>
    public string Value => _value;

    /// <summary>The path of the parent — <see cref="Root"/> for a top-level node.</summary>
    public TreePath Parent
    {
        get
        {
            // Every path built by Child starts with the separator, so a top-level node cuts at 0
            // and yields Root. Root has no separator, and Max turns its -1 into 0, so Root's
            // parent is Root.
            int cut = _value.LastIndexOf(Separator);
            return new TreePath(_value[..Math.Max(cut, 0)]);
        }
    }

    /// <summary>The path of the child node <paramref name="id"/> under this node.</summary>
    public TreePath Child(Guid id) => new($"{_value}{Separator}{id}");

    /// <summary>Whether this path is <paramref name="ancestor"/> or lies under it.</summary>
    public bool IsWithin(TreePath ancestor) =>
        _value == ancestor._value ||
        _value.StartsWith(ancestor._value + Separator, StringComparison.Ordinal);

    /// <summary>
    /// This path with the <paramref name="from"/> prefix replaced by
    /// <paramref name="to"/> — the move that Indent or Outdent makes.
    /// </summary>
    public TreePath Rebase(TreePath from, TreePath to) =>
        IsWithin(from) ? new(to._value + _value[from._value.Length..]) : this;

    public override string ToString() => _value;

    /// <summary>
    /// Equality is ordinal on the whole text, matching the ordinal prefix test in IsWithin.
    /// </summary>
    public bool Equals(TreePath other) => _value == other._value;

    public override bool Equals(object? obj) => obj is TreePath other && Equals(other);

    /// <summary>
    /// A default TreePath holds a null _value, so the hash falls back to 0 instead of throwing.
    /// </summary>
    public override int GetHashCode() => _value?.GetHashCode() ?? 0;

    public static bool operator ==(TreePath left, TreePath right) => left.Equals(right);

    public static bool operator !=(TreePath left, TreePath right) => !(left == right);
}
