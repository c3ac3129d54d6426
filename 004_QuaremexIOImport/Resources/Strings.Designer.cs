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
}
