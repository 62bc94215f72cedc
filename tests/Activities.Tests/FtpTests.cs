using System.Net;
using Activities.FTP;
using Activities.Tests.Hosts;
using Xunit;

namespace Activities.Tests;

/// <summary>The FTP pack's activities, each run by the engine as a script, against a local FTP server.</summary>
public sealed class FtpTests : IDisposable
{
    private readonly FtpHost _ftp = new();
    private readonly string _local = Directory.CreateTempSubdirectory("ftplocal").FullName;

    public void Dispose()
    {
        _ftp.Dispose();
        Directory.Delete(_local, true);
    }

    private Step Ftp(string activity, int? option = null) => new Step("Activities.FTP." + activity, option)
        .Set("Server", _ftp.Server).Set("Port", _ftp.Port).Set("Login", _ftp.User).Set("Password", _ftp.Password);

    private string Remote(string path, string text)
    {
        var file = _ftp.Local(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, text);
        return file;
    }

    [Fact]
    public void FolderAdd_creates_a_folder_and_an_existing_one_gives_the_servers_error()
    {
        ScriptRun.Run(Ftp(nameof(FolderAdd)).Set("DirectoryPath", "/reports"));

        Assert.True(Directory.Exists(_ftp.Local("reports")));
        var ex = Assert.Throws<WebException>(() => ScriptRun.Run(Ftp(nameof(FolderAdd)).Set("DirectoryPath", "/reports")));
        Assert.Equal(FtpStatusCode.ActionNotTakenFileUnavailable, ((FtpWebResponse)ex.Response!).StatusCode);
    }

    [Fact]
    public void FileUpload_stores_a_local_file_in_a_remote_folder()
    {
        Directory.CreateDirectory(_ftp.Local("in"));
        var local = Path.Combine(_local, "up.txt");
        File.WriteAllText(local, "uploaded");

        Directory.CreateDirectory(_ftp.Local("data"));

        // "data" is a folder on the server only.
        ScriptRun.Run(
            Ftp("FileUpload").Set("RemotePath", "/in/").Set("FilePath", local),
            Ftp("FileUpload").Set("RemotePath", "data").Set("FilePath", local));

        Assert.Equal("uploaded", File.ReadAllText(_ftp.Local("in/up.txt")));
        Assert.Equal("uploaded", File.ReadAllText(_ftp.Local("data/up.txt")));
    }

    [Fact]
    public void FileDownload_saves_into_a_folder_and_a_missing_file_gives_the_servers_error()
    {
        Remote("docs/a.txt", "remote text");

        ScriptRun.Run(Ftp(nameof(FileDownload)).Set("FileDirectoryPath", "/docs/a.txt").Set("FolderPath", _local + "/"));

        Assert.Equal("remote text", File.ReadAllText(Path.Combine(_local, "a.txt")));
        var ex = Assert.Throws<WebException>(() => ScriptRun.Run(
            Ftp(nameof(FileDownload)).Set("FileDirectoryPath", "/docs/none.txt").Set("FolderPath", _local + "/")));
        Assert.Equal(FtpStatusCode.ActionNotTakenFileUnavailable, ((FtpWebResponse)ex.Response!).StatusCode);
    }

    [Fact]
    public void PathExists_checks_files_and_folders()
    {
        Remote("docs/a.txt", "x");

        var vars = ScriptRun.Run(
            Ftp(nameof(PathExists), 0).Set("FileDirectoryPath", "/docs/a.txt").Out("Result", "file"),
            Ftp(nameof(PathExists), 0).Set("FileDirectoryPath", "/docs/none.txt").Out("Result", "noFile"),
            Ftp(nameof(PathExists), 1).Set("FileDirectoryPath", "/docs").Out("Result", "folder"),
            Ftp(nameof(PathExists), 1).Set("FileDirectoryPath", "/nodir").Out("Result", "noFolder"));

        Assert.Equal((true, false, true, false), ((bool)vars["file"]!, (bool)vars["noFile"]!, (bool)vars["folder"]!, (bool)vars["noFolder"]!));
    }

    [Fact]
    public void GetFiles_lists_a_folder_and_its_subfolders()
    {
        Remote("docs/a.txt", "1");
        Remote("docs/sub/b.txt", "2");
        Remote("docs/sub/deeper/c.txt", "3");

        var vars = ScriptRun.Run(
            Ftp("GetFiles").Set("DirectoryPath", "/docs").Out("Files", "flat"),
            Ftp("GetFiles").Set("DirectoryPath", "/").Set("SearchInSubfolders", true).Out("Files", "all"));

        Assert.Equal(new[] { "/docs/a.txt", "/docs/sub" }, (List<string>)vars["flat"]!);
        Assert.Equal(new[] { "/docs/a.txt", "/docs/sub/b.txt", "/docs/sub/deeper/c.txt" }, (List<string>)vars["all"]!);
    }

    [Fact]
    public void PathCopy_copies_overwrites_and_moves()
    {
        Remote("a.txt", "first");
        Remote("b.txt", "second");
        Remote("kept/old.txt", "old");
        Remote("c.txt", "third");

        ScriptRun.Run(
            Ftp(nameof(PathCopy)).Set("FileDirectoryPath", "/a.txt").Set("FileDirectoryPathNew", "/copy.txt"),
            Ftp(nameof(PathCopy)).Set("FileDirectoryPath", "/a.txt").Set("FileDirectoryPathNew", "/kept"),
            Ftp(nameof(PathCopy)).Set("FileDirectoryPath", "/a.txt").Set("FileDirectoryPathNew", "/kept/old.txt").Set("Overwrite", true),
            Ftp(nameof(PathCopy)).Set("FileDirectoryPath", "/b.txt").Set("FileDirectoryPathNew", "/b.txt"),
            Ftp(nameof(PathCopy)).Set("FileDirectoryPath", "/b.txt").Set("FileDirectoryPathNew", "/moved.txt").Set("DeleteOldFile", true),
            Ftp(nameof(PathCopy)).Set("FileDirectoryPath", "/a.txt").Set("FileDirectoryPathNew", "/c.txt"),
            Ftp(nameof(PathCopy)).Set("FileDirectoryPath", "/c.txt").Set("FileDirectoryPathNew", "/c.txt").Set("DeleteOldFile", true));

        Assert.Equal("first", File.ReadAllText(_ftp.Local("copy.txt")));
        Assert.Equal("first", File.ReadAllText(_ftp.Local("kept/a.txt")));
        Assert.Equal("first", File.ReadAllText(_ftp.Local("kept/old.txt")));
        Assert.Equal("second", File.ReadAllText(_ftp.Local("moved.txt")));
        Assert.False(File.Exists(_ftp.Local("b.txt")));
        Assert.True(File.Exists(_ftp.Local("a.txt")));
        // Without Overwrite an existing target stays, and a copy onto itself copies and deletes nothing.
        Assert.Equal("third", File.ReadAllText(_ftp.Local("c.txt")));
    }

    [Fact]
    public void PathDelete_removes_a_file_and_an_empty_folder()
    {
        Remote("gone/f.txt", "x");

        ScriptRun.Run(
            Ftp(nameof(PathDelete), 0).Set("FileDirectoryPath", "/gone/f.txt"),
            Ftp(nameof(PathDelete), 1).Set("FileDirectoryPath", "/gone"));

        Assert.False(Directory.Exists(_ftp.Local("gone")));
    }
}
