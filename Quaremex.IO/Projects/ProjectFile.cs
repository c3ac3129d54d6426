using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Text.Unicode;
using Quaremex.Domain;
using Res = Quaremex.IO.Resources.Strings;

namespace Quaremex.IO.Projects;

/// <summary>A file that is not a project this program can read; its message is shown to the user as it is.</summary>
public sealed class ProjectFormatException(string message, Exception? innerException = null)
    : Exception(message, innerException);

/// <summary>
/// The .quaremex project file: plain JSON text that can be read in a text editor. The domain
/// classes are written as they are, inside a small envelope that marks the file as a project.
/// Built-in names (the base scenario, the built-in columns) are stored in their neutral wording
/// and shown in the UI language, so a file reads the same under any language.
/// </summary>
public static class ProjectFile
{
    private const string FormatName = "quaremex";

    /// <summary>Readable text: indented, camelCase, enums by name, Cyrillic left unescaped.</summary>
    internal static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
        Converters = { new JsonStringEnumConverter() },
        // Computed properties (ActiveScenario, Display, Section, IsComputed) have no setter and
        // are left out of the file.
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SkipComputed } },
    };

    /// <summary>Reading also refuses a null where the model allows none, such as "items": null.</summary>
    internal static readonly JsonSerializerOptions ReadOptions = new(Options) { RespectNullableAnnotations = true };

    public static async Task<BomProject> LoadAsync(string path, CancellationToken cancellationToken = default)
    {
        var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
        ProjectDocument? document;
        try
        {
            document = JsonSerializer.Deserialize<ProjectDocument>(bytes, ReadOptions);
        }
        catch (JsonException ex)
        {
            throw Unreadable(path, ex);
        }

        if (document?.Format != FormatName || document.Project is null)
            throw Unreadable(path, null);
        return Shown(document.Project);
    }

    /// <summary>
    /// Writes a copy of <paramref name="project"/> under <paramref name="name"/> (its own name when
    /// null). The text is made whole before the file is opened, so a failure leaves the old file.
    /// </summary>
    public static async Task SaveAsync(BomProject project, string path, string? name = null,
        CancellationToken cancellationToken = default)
    {
        var document = new ProjectDocument { Format = FormatName, Project = Stored(project, name) };
        var bytes = JsonSerializer.SerializeToUtf8Bytes(document, Options);
        await File.WriteAllBytesAsync(path, bytes, cancellationToken);
    }

    /// <summary>A copy with the built-in names in their neutral wording; the project itself is left as it is.</summary>
    internal static BomProject Stored(BomProject project, string? name = null)
    {
        var copy = project.Clone();
        copy.Name = name ?? project.Name;
        foreach (var scenario in copy.Scenarios)
            scenario.Name = DefaultNames.Stored(scenario.Name, DefaultNames.BaseScenario);
        foreach (var column in copy.Columns)
            column.Name = DefaultNames.Stored(column.Name, DefaultNames.OfColumn(column.Key));
        return copy;
    }

    /// <summary>Turns the stored built-in names of a loaded project into the UI language, in place.</summary>
    internal static BomProject Shown(BomProject project)
    {
        foreach (var scenario in project.Scenarios)
            scenario.Name = DefaultNames.Shown(scenario.Name, DefaultNames.BaseScenario);
        foreach (var column in project.Columns)
            column.Name = DefaultNames.Shown(column.Name, DefaultNames.OfColumn(column.Key));
        return project;
    }

    private static ProjectFormatException Unreadable(string path, Exception? innerException) =>
        new(string.Format(CultureInfo.CurrentCulture, Res.ProjectUnreadable, Path.GetFileName(path)), innerException);

    private static void SkipComputed(JsonTypeInfo typeInfo)
    {
        if (typeInfo.Kind != JsonTypeInfoKind.Object)
            return;
        for (var i = typeInfo.Properties.Count - 1; i >= 0; i--)
        {
            if (typeInfo.Properties[i].Set is null)
                typeInfo.Properties.RemoveAt(i);
        }
    }

    /// <summary>The file's top level: a mark that it is a project, and the project.</summary>
    private sealed class ProjectDocument
    {
        public string? Format { get; init; }
        public BomProject? Project { get; init; }
    }
}
