using System.IO.Compression;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Xml.Linq;
using Studio.Settings;

namespace Studio.MasterServer;

/// <summary>What a Master project holds: a project, a project or script template, or a dependency.</summary>
public enum MasterProjectType
{
    Project,
    ProjectTemplate,
    ScriptTemplate,
    Dependency
}

/// <summary>A project stored on the Master, with its uploaded versions.</summary>
public sealed record MasterProject(string Id, string Name, string Description, MasterProjectType Type, MasterProjectVersion[] Versions)
    : BR.Master.Templates.ITemplateInfo
{
    /// <summary>The highest version, or null when none is uploaded.</summary>
    public MasterProjectVersion LatestVersion => Versions.MaxBy(v => Version.Parse(v.Version));
}

/// <summary>One uploaded version of a Master project; the file is a zip of its folder.</summary>
public sealed record MasterProjectVersion(string Version, string Description, bool IsActual, long FileSize, DateTime Created);

/// <summary>
/// The Master's project routes (/api/Projects), over the connection's address and token: list, create, upload a
/// version (a zip or a .nupkg of the project folder) and download one into a folder.
/// </summary>
public sealed class MasterProjectApi
{
    private const string ProjectsUrl = "/api/Projects";
    private readonly HttpClient _httpClient;

    public MasterProjectApi(Uri address, string accessToken)
    {
        _httpClient = new HttpClient { BaseAddress = address };
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
    }

    public async Task<MasterProject[]> GetProjectsAsync(MasterProjectType type, CancellationToken cancellationToken = default) =>
        await ReadAsync<MasterProject[]>(await _httpClient.GetAsync($"{ProjectsUrl}?type={type}", cancellationToken), cancellationToken);

    public async Task<MasterProject> GetProjectAsync(string id, CancellationToken cancellationToken = default) =>
        await ReadAsync<MasterProject>(await _httpClient.GetAsync($"{ProjectsUrl}/{Uri.EscapeDataString(id)}", cancellationToken), cancellationToken);

    public async Task<MasterProject> CreateProjectAsync(string name, string description, MasterProjectType type, CancellationToken cancellationToken = default) =>
        await ReadAsync<MasterProject>(await _httpClient.PostAsync(ProjectsUrl,
            JsonContent.Create(new { Name = name, Description = description, Type = type.ToString() }), cancellationToken), cancellationToken);

    /// <summary>
    /// Uploads the folder (or one file) as a new version; the Master refuses a version not above its latest. As a
    /// <see cref="UploadMasterFormatArchive.Nupkg"/> the zip also holds, at its root, the package's manifest
    /// (<c>name.nuspec</c>) with <paramref name="name"/> (the Master project's) as its id and the version.
    /// </summary>
    public async Task<MasterProject> UploadAsync(string id, string path, Version version, string description, bool isActual, CancellationToken cancellationToken = default,
        UploadMasterFormatArchive format = UploadMasterFormatArchive.Zip, string name = null)
    {
        using var zip = new MemoryStream();
        if (Directory.Exists(path))
            ZipFile.CreateFromDirectory(path, zip);
        else
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                archive.CreateEntryFromFile(path, Path.GetFileName(path));
        var nupkg = format == UploadMasterFormatArchive.Nupkg;
        if (nupkg)
        {
            XNamespace ns = "http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd";
            using var archive = new ZipArchive(zip, ZipArchiveMode.Update, true);
            using var manifest = archive.CreateEntry(name + ".nuspec").Open();
            new XDocument(new XElement(ns + "package", new XElement(ns + "metadata",
                new XElement(ns + "id", name), new XElement(ns + "version", version), new XElement(ns + "authors", name),
                new XElement(ns + "description", string.IsNullOrEmpty(description) ? name : description)))).Save(manifest);
        }

        using var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(zip.ToArray()), "file", nupkg ? $"{name}.{version}.nupkg" : "project.zip" },
            { new StringContent(version.ToString()), "version" },
            { new StringContent(description ?? string.Empty), "description" },
            { new StringContent(isActual.ToString()), "isActual" }
        };
        return await ReadAsync<MasterProject>(await _httpClient.PostAsync($"{ProjectsUrl}/{Uri.EscapeDataString(id)}/Versions", form, cancellationToken), cancellationToken);
    }

    /// <summary>Downloads a version and unpacks it into the folder, overwriting files of the same names.</summary>
    public async Task DownloadAsync(string id, string version, string directory, CancellationToken cancellationToken = default)
    {
        var response = await _httpClient.GetAsync($"{ProjectsUrl}/{Uri.EscapeDataString(id)}/Versions/{Uri.EscapeDataString(version)}/File", cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
        Directory.CreateDirectory(directory);
        ZipFile.ExtractToDirectory(await response.Content.ReadAsStreamAsync(cancellationToken), directory, true);
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        await EnsureSuccessAsync(response, cancellationToken);
        return await response.Content.ReadFromJsonAsync<T>(new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)
        {
            Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
        }, cancellationToken);
    }

    // As the connector's queue routes do: the Master's refusal text becomes the message.
    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException((await response.Content.ReadAsStringAsync(cancellationToken)).Split("\r\n")[0], null, response.StatusCode);
    }
}
