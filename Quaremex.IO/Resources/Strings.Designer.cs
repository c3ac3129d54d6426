namespace Quaremex.IO.Resources;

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
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Quaremex.IO.Resources.Strings", typeof(Strings).Assembly);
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
    ///   Looks up a localized string similar to Imported assembly.
    /// </summary>
    internal static string DefaultRootName {
        get {
            return ResourceManager.GetString("DefaultRootName", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to The row's level has no parent above it; the row is placed under the root.
    /// </summary>
    internal static string ImportLevelMismatch {
        get {
            return ResourceManager.GetString("ImportLevelMismatch", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to The row has neither a code nor a name and is skipped.
    /// </summary>
    internal static string ImportNoCodeOrName {
        get {
            return ResourceManager.GetString("ImportNoCodeOrName", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Quantity &quot;{0}&quot; read as {1}.
    /// </summary>
    internal static string ImportQuantityParsed {
        get {
            return ResourceManager.GetString("ImportQuantityParsed", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Unknown unit &quot;{0}&quot;; the unit {1} is kept.
    /// </summary>
    internal static string ImportUnknownUnit {
        get {
            return ResourceManager.GetString("ImportUnknownUnit", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Assembly.
    /// </summary>
    internal static string KindAssembly {
        get {
            return ResourceManager.GetString("KindAssembly", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Part.
    /// </summary>
    internal static string KindPart {
        get {
            return ResourceManager.GetString("KindPart", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Purchased item.
    /// </summary>
    internal static string KindPurchased {
        get {
            return ResourceManager.GetString("KindPurchased", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Standard item.
    /// </summary>
    internal static string KindStandard {
        get {
            return ResourceManager.GetString("KindStandard", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Material.
    /// </summary>
    internal static string KindMaterial {
        get {
            return ResourceManager.GetString("KindMaterial", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Work.
    /// </summary>
    internal static string KindWork {
        get {
            return ResourceManager.GetString("KindWork", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Other.
    /// </summary>
    internal static string KindOther {
        get {
            return ResourceManager.GetString("KindOther", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Materials.
    /// </summary>
    internal static string CostMaterials {
        get {
            return ResourceManager.GetString("CostMaterials", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Purchased items.
    /// </summary>
    internal static string CostPurchased {
        get {
            return ResourceManager.GetString("CostPurchased", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Labour ({0} h × {1}).
    /// </summary>
    internal static string CostLabour {
        get {
            return ResourceManager.GetString("CostLabour", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Direct costs.
    /// </summary>
    internal static string CostDirect {
        get {
            return ResourceManager.GetString("CostDirect", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Overhead ({0}% of {1}).
    /// </summary>
    internal static string CostOverhead {
        get {
            return ResourceManager.GetString("CostOverhead", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to direct costs.
    /// </summary>
    internal static string OverheadOfDirect {
        get {
            return ResourceManager.GetString("OverheadOfDirect", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to labour.
    /// </summary>
    internal static string OverheadOfLabour {
        get {
            return ResourceManager.GetString("OverheadOfLabour", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Cost.
    /// </summary>
    internal static string CostTotal {
        get {
            return ResourceManager.GetString("CostTotal", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Markup ({0}%).
    /// </summary>
    internal static string CostMarkup {
        get {
            return ResourceManager.GetString("CostMarkup", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Price of the batch ({0} pcs).
    /// </summary>
    internal static string CostBatchPrice {
        get {
            return ResourceManager.GetString("CostBatchPrice", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Price per unit.
    /// </summary>
    internal static string CostUnitPrice {
        get {
            return ResourceManager.GetString("CostUnitPrice", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Level.
    /// </summary>
    internal static string HeaderLevel {
        get {
            return ResourceManager.GetString("HeaderLevel", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Code.
    /// </summary>
    internal static string HeaderCode {
        get {
            return ResourceManager.GetString("HeaderCode", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Name.
    /// </summary>
    internal static string HeaderName {
        get {
            return ResourceManager.GetString("HeaderName", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Kind.
    /// </summary>
    internal static string HeaderKind {
        get {
            return ResourceManager.GetString("HeaderKind", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Quantity.
    /// </summary>
    internal static string HeaderQuantity {
        get {
            return ResourceManager.GetString("HeaderQuantity", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Unit.
    /// </summary>
    internal static string HeaderUnit {
        get {
            return ResourceManager.GetString("HeaderUnit", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Required.
    /// </summary>
    internal static string HeaderRequired {
        get {
            return ResourceManager.GetString("HeaderRequired", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Actually used.
    /// </summary>
    internal static string HeaderUsed {
        get {
            return ResourceManager.GetString("HeaderUsed", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Price.
    /// </summary>
    internal static string HeaderPrice {
        get {
            return ResourceManager.GetString("HeaderPrice", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Amount.
    /// </summary>
    internal static string HeaderAmount {
        get {
            return ResourceManager.GetString("HeaderAmount", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Places.
    /// </summary>
    internal static string HeaderPlaces {
        get {
            return ResourceManager.GetString("HeaderPlaces", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Time per unit.
    /// </summary>
    internal static string HeaderTime {
        get {
            return ResourceManager.GetString("HeaderTime", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Time unit.
    /// </summary>
    internal static string HeaderTimeUnit {
        get {
            return ResourceManager.GetString("HeaderTimeUnit", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Note.
    /// </summary>
    internal static string HeaderNote {
        get {
            return ResourceManager.GetString("HeaderNote", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Group.
    /// </summary>
    internal static string HeaderGroup {
        get {
            return ResourceManager.GetString("HeaderGroup", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Base item.
    /// </summary>
    internal static string HeaderBaseItem {
        get {
            return ResourceManager.GetString("HeaderBaseItem", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Factor.
    /// </summary>
    internal static string HeaderFactor {
        get {
            return ResourceManager.GetString("HeaderFactor", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Priority.
    /// </summary>
    internal static string HeaderPriority {
        get {
            return ResourceManager.GetString("HeaderPriority", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to In use.
    /// </summary>
    internal static string HeaderInUse {
        get {
            return ResourceManager.GetString("HeaderInUse", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Cost item.
    /// </summary>
    internal static string HeaderCostItem {
        get {
            return ResourceManager.GetString("HeaderCostItem", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Structure.
    /// </summary>
    internal static string SheetStructure {
        get {
            return ResourceManager.GetString("SheetStructure", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Summary.
    /// </summary>
    internal static string SheetSummary {
        get {
            return ResourceManager.GetString("SheetSummary", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Costing.
    /// </summary>
    internal static string SheetCosting {
        get {
            return ResourceManager.GetString("SheetCosting", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Substitutes.
    /// </summary>
    internal static string SheetSubstitutes {
        get {
            return ResourceManager.GetString("SheetSubstitutes", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Items.
    /// </summary>
    internal static string SheetItems {
        get {
            return ResourceManager.GetString("SheetItems", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Specification.
    /// </summary>
    internal static string PdfSpecification {
        get {
            return ResourceManager.GetString("PdfSpecification", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0} — page {1} of {2}.
    /// </summary>
    internal static string PdfPage {
        get {
            return ResourceManager.GetString("PdfPage", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Total.
    /// </summary>
    internal static string Total {
        get {
            return ResourceManager.GetString("Total", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to "{0}" cannot be opened: it is not a project file or it is damaged.
    /// </summary>
    internal static string ProjectUnreadable {
        get {
            return ResourceManager.GetString("ProjectUnreadable", resourceCulture);
        }
    }
}
