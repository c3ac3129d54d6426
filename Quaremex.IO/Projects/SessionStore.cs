using System.Text.Json;
using Quaremex.Domain;

namespace Quaremex.IO.Projects;

/// <summary>Where the work stood when the program last saved it: the project, its file and whether it is the sample.</summary>
public sealed class SessionState
{
    public required BomProject Project { get; init; }

    /// <summary>The file the project came from or was saved to; null while unsaved.</summary>
    public string? ProjectPath { get; init; }

    public bool IsSample { get; init; }
}

/// <summary>
/// The autosaved session in the settings folder. The same folder holds the log, the updates and
/// the language choice, so callers take it from <see cref="Directory"/>.
/// </summary>
public sealed class SessionStore(string directory)
{
    private const string FileName = "session.json";

    /// <summary>The user's settings folder for this program.</summary>
    public static SessionStore Default { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Quaremex"));

    public string Directory { get; } = directory;

    private string FilePath => Path.Combine(Directory, FileName);

    /// <summary>The saved session, or null when there is none or it cannot be read.</summary>
    public SessionState? TryLoad()
    {
        try
        {
            var state = JsonSerializer.Deserialize<SessionState>(File.ReadAllBytes(FilePath), ProjectFile.ReadOptions);
            if (state is null)
                return null;
            ProjectFile.Shown(state.Project);
            return state;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// <summary>Saves the session, built-in names in their neutral wording as in a project file.</summary>
    public void Save(SessionState state)
    {
        System.IO.Directory.CreateDirectory(Directory);
        var stored = new SessionState
        {
            Project = ProjectFile.Stored(state.Project),
            ProjectPath = state.ProjectPath,
            IsSample = state.IsSample,
        };
        File.WriteAllBytes(FilePath, JsonSerializer.SerializeToUtf8Bytes(stored, ProjectFile.Options));
    }
}
