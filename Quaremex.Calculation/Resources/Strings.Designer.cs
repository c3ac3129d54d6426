namespace Quaremex.Calculation.Resources;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
internal partial class Strings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Strings() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Quaremex.Calculation.Resources.Strings", typeof(Strings).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to and further {0}.
    /// </summary>
    internal static string AndMore {
        get {
            return ResourceManager.GetString("AndMore", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: {1}.
    /// </summary>
    internal static string ColumnMessage {
        get {
            return ResourceManager.GetString("ColumnMessage", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: a formula refers to its own column.
    /// </summary>
    internal static string ColumnSelfReference {
        get {
            return ResourceManager.GetString("ColumnSelfReference", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to a circular dependency: {0}.
    /// </summary>
    internal static string Cycle {
        get {
            return ResourceManager.GetString("Cycle", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {1}: the assembly is nested too deeply (over {0} levels).
    /// </summary>
    internal static string DepthExceeded {
        get {
            return ResourceManager.GetString("DepthExceeded", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to the code {0} is used by several items.
    /// </summary>
    internal static string DuplicateCode {
        get {
            return ResourceManager.GetString("DuplicateCode", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: the item is included more than once in the assembly {1}.
    /// </summary>
    internal static string DuplicateInAssembly {
        get {
            return ResourceManager.GetString("DuplicateInAssembly", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to the function {0} expects {1} argument(s).
    /// </summary>
    internal static string FormulaArgumentCount {
        get {
            return ResourceManager.GetString("FormulaArgumentCount", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to division by zero.
    /// </summary>
    internal static string FormulaDivisionByZero {
        get {
            return ResourceManager.GetString("FormulaDivisionByZero", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to the formula is empty.
    /// </summary>
    internal static string FormulaEmpty {
        get {
            return ResourceManager.GetString("FormulaEmpty", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to expected &apos;{0}&apos;.
    /// </summary>
    internal static string FormulaExpected {
        get {
            return ResourceManager.GetString("FormulaExpected", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to expected a column name.
    /// </summary>
    internal static string FormulaExpectedColumn {
        get {
            return ResourceManager.GetString("FormulaExpectedColumn", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to unexpected &apos;{0}&apos;.
    /// </summary>
    internal static string FormulaExtraSymbol {
        get {
            return ResourceManager.GetString("FormulaExtraSymbol", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to the formula is incomplete.
    /// </summary>
    internal static string FormulaIncomplete {
        get {
            return ResourceManager.GetString("FormulaIncomplete", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to invalid symbol &apos;{0}&apos;.
    /// </summary>
    internal static string FormulaInvalidSymbol {
        get {
            return ResourceManager.GetString("FormulaInvalidSymbol", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to ROUND expects one or two arguments.
    /// </summary>
    internal static string FormulaRoundArguments {
        get {
            return ResourceManager.GetString("FormulaRoundArguments", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to unknown function &apos;{0}&apos;.
    /// </summary>
    internal static string FormulaUnknownFunction {
        get {
            return ResourceManager.GetString("FormulaUnknownFunction", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to unknown token &apos;{0}&apos;.
    /// </summary>
    internal static string FormulaUnknownToken {
        get {
            return ResourceManager.GetString("FormulaUnknownToken", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: the base item is not a member of the group.
    /// </summary>
    internal static string GroupBaseNotMember {
        get {
            return ResourceManager.GetString("GroupBaseNotMember", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: the group is empty.
    /// </summary>
    internal static string GroupEmpty {
        get {
            return ResourceManager.GetString("GroupEmpty", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: a group position points to a deleted item.
    /// </summary>
    internal static string GroupMissingItem {
        get {
            return ResourceManager.GetString("GroupMissingItem", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: the group has no base item.
    /// </summary>
    internal static string GroupWithoutBase {
        get {
            return ResourceManager.GetString("GroupWithoutBase", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: units are not compatible for summation ({1}, {2}).
    /// </summary>
    internal static string IncompatibleUnits {
        get {
            return ResourceManager.GetString("IncompatibleUnits", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: the formula references an empty value ({1}): {2} {3}.
    /// </summary>
    internal static string MissingValues {
        get {
            return ResourceManager.GetString("MissingValues", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to the row points to a deleted item.
    /// </summary>
    internal static string RowMissingItem {
        get {
            return ResourceManager.GetString("RowMissingItem", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to the row points to a deleted parent.
    /// </summary>
    internal static string RowMissingParent {
        get {
            return ResourceManager.GetString("RowMissingParent", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}: the row has no item.
    /// </summary>
    internal static string RowWithoutItem {
        get {
            return ResourceManager.GetString("RowWithoutItem", resourceCulture);
        }
    }
}
