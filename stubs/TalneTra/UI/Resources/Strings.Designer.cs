// Stand-in for the maker's TalneTra library: the texts of its language menu.
#nullable disable
namespace TalneTra.UI.Resources;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
public partial class Strings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Strings() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TalneTra.UI.Resources.Strings", typeof(Strings).Assembly);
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
    public static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Language.
    /// </summary>
    public static string Language {
        get {
            return ResourceManager.GetString("Language", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to As in the system.
    /// </summary>
    public static string LanguageSystem {
        get {
            return ResourceManager.GetString("LanguageSystem", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to English.
    /// </summary>
    public static string LanguageEnglish {
        get {
            return ResourceManager.GetString("LanguageEnglish", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Русский.
    /// </summary>
    public static string LanguageRussian {
        get {
            return ResourceManager.GetString("LanguageRussian", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Language.
    /// </summary>
    public static string LanguageRestartTitle {
        get {
            return ResourceManager.GetString("LanguageRestartTitle", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to The new language applies after a restart. Restart now?.
    /// </summary>
    public static string LanguageRestartQuestion {
        get {
            return ResourceManager.GetString("LanguageRestartQuestion", resourceCulture);
        }
    }
}
