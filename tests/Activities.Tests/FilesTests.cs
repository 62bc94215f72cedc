using System.Diagnostics;
using Activities.Files;
using VALVINOR.Logic.Savers;
using Xunit;
using FilesResources = Activities.Files.Properties.Resources;

namespace Activities.Tests;

/// <summary>The Files pack's activities, each run by the engine as a script, in a temporary folder.</summary>
public sealed class FilesTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("files").FullName;

    private string P(string relative) => Path.Combine(_dir, relative);

    private string Write(string relative, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(P(relative))!);
        File.WriteAllText(P(relative), text);
        return P(relative);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private static Step Files(string activity, int? option = null) => new("Activities.Files." + activity, option);

    [Fact]
    public void CreateFolder_creates_missing_parents()
    {
        ScriptRun.Run(Files(nameof(CreateFolder)).Set("NewFolderPath", P("a/b/c")));

        Assert.True(Directory.Exists(P("a/b/c")));
    }

    [Fact]
    public void DeleteFile_removes_a_file_and_a_folder_with_its_contents()
    {
        var file = Write("f.txt", "x");
        Write("d/sub/g.txt", "y");

        ScriptRun.Run(
            Files(nameof(DeleteFile)).Set("FilePath", file),
            Files(nameof(DeleteFile)).Set("FilePath", P("d")));

        Assert.False(File.Exists(file));
        Assert.False(Directory.Exists(P("d")));
        Assert.Throws<FileNotFoundException>(() => ScriptRun.Run(Files(nameof(DeleteFile)).Set("FilePath", P("none"))));
    }

    [Fact]
    public void PathExist_tells_files_and_folders_from_missing_paths()
    {
        var file = Write("f.txt", "x");

        var vars = ScriptRun.Run(
            Files(nameof(PathExist)).Set("FileDirectoryPath", file).Out("Result", "fileExists"),
            Files(nameof(PathExist)).Set("FileDirectoryPath", _dir).Out("Result", "dirExists"),
            Files(nameof(PathExist)).Set("FileDirectoryPath", P("none")).Out("Result", "missing"));

        Assert.Equal(true, vars["fileExists"]);
        Assert.Equal(true, vars["dirExists"]);
        Assert.Equal(false, vars["missing"]);
    }

    [Fact]
    public void An_empty_path_gives_the_packs_own_message()
    {
        var ex = Assert.Throws<ArgumentException>(() => ScriptRun.Run(Files(nameof(PathExist)).Set("FileDirectoryPath", "")));

        Assert.Equal(FilesResources.FilePathWasNull_Exception, ex.Message);
    }

    [Fact]
    public void GetListFilesOrCatalogs_lists_top_level_files_or_folders()
    {
        Write("a.txt", "1");
        Write("b.txt", "2");
        Write("sub/deep.txt", "3");

        var vars = ScriptRun.Run(
            Files(nameof(GetListFilesOrCatalogs), 0).Set("DirPath", _dir).Out("ListFilesOrCatalogs", "files"),
            Files(nameof(GetListFilesOrCatalogs), 1).Set("DirPath", _dir).Out("ListFilesOrCatalogs", "dirs"));

        Assert.Equal(new[] { P("a.txt"), P("b.txt") }, ((List<string>)vars["files"]!).Order());
        Assert.Equal(new[] { P("sub") }, (List<string>)vars["dirs"]!);
    }

    [Fact]
    public void GetInfo_describes_a_file_and_a_folder()
    {
        var file = Write("sub/info.txt", "12345");

        var vars = ScriptRun.Run(
            Files(nameof(GetInfo), 0).Set("FilePath", file).Out("FileInfo", "fileInfo"),
            Files(nameof(GetInfo), 1).Set("FilePath", P("sub")).Out("DirectoryInfo", "dirInfo"));

        var info = (FileInFormation)vars["fileInfo"]!;
        Assert.Equal(("info.txt", ".txt", 5L, P("sub")), (info.Name, info.Extension, info.Length, info.DirectoryName));
        var dir = (DirectoryInformation)vars["dirInfo"]!;
        Assert.Equal(("sub", P("sub"), true), (dir.Name, dir.Fullname, dir.Exists));
        Assert.Equal(_dir, dir.Parent.Fullname);
        // The folder's local time, as FileInFormation gives a file's.
        Assert.Equal((Directory.GetLastWriteTime(P("sub")), DateTimeKind.Local), (dir.LastWriteTime, dir.LastWriteTime.Kind));
    }

    [Fact]
    public void ReadFile_decodes_a_code_page()
    {
        var file = P("cp.txt");
        File.WriteAllBytes(file, new byte[] { 0xCF, 0xF0, 0xE8, 0xE2, 0xE5, 0xF2 }); // "Привет" in windows-1251

        var vars = ScriptRun.Run(Files(nameof(ReadFile)).Set("FilePath", file).Set("Encode", "windows-1251").Out("Content", "text"));

        Assert.Equal("Привет", vars["text"]);
    }

    [Fact]
    public void WriteFile_overwrites_then_appends()
    {
        var file = Write("w.txt", "old");

        ScriptRun.Run(
            Files(nameof(WriteFile), 0).Set("FilePath", file).Set("Text", "new"),
            Files(nameof(WriteFile), 1).Set("FilePath", file).Set("Text", "+more"));

        Assert.Equal("new+more", File.ReadAllText(file));
    }

    [Fact]
    public void Rename_keeps_the_extension_of_a_file_and_renames_a_folder()
    {
        var file = Write("report.txt", "r");
        Directory.CreateDirectory(P("olddir"));

        ScriptRun.Run(
            Files(nameof(Rename), 0).Set("PathToObject", file).Set("NewName", "final"),
            Files(nameof(Rename), 1).Set("PathToObject", P("olddir")).Set("NewName", "newdir"));

        Assert.True(File.Exists(P("final.txt")));
        Assert.False(File.Exists(file));
        Assert.True(Directory.Exists(P("newdir")));
    }

    [Fact]
    public void CopyFileCatalog_copies_a_folder_tree_and_moves_a_folder_and_a_file()
    {
        Write("src/a.txt", "a");
        Write("src/sub/b.txt", "b");
        Write("tree/sub/deep/c.txt", "c");
        var moved = Write("m.txt", "m");

        ScriptRun.Run(
            Files(nameof(CopyFileCatalog)).Set("PathFrom", P("src")).Set("PathTo", P("dest")),
            Files(nameof(CopyFileCatalog)).Set("PathFrom", P("tree")).Set("PathTo", P("dest")).Set("WithDeleteFrom", true),
            Files(nameof(CopyFileCatalog)).Set("PathFrom", moved).Set("PathTo", P("dest/renamed.txt")).Set("WithDeleteFrom", true),
            Files(nameof(CopyFileCatalog)).Set("PathFrom", P("src")).Set("PathTo", P("v1.2/dest")));

        Assert.Equal("a", File.ReadAllText(P("dest/src/a.txt")));
        Assert.Equal("b", File.ReadAllText(P("dest/src/sub/b.txt")));
        Assert.True(File.Exists(P("src/a.txt")));
        Assert.Equal("c", File.ReadAllText(P("dest/tree/sub/deep/c.txt")));
        Assert.False(Directory.Exists(P("tree")));
        Assert.Equal("m", File.ReadAllText(P("dest/renamed.txt")));
        Assert.False(File.Exists(moved));
        Assert.Equal("a", File.ReadAllText(P("v1.2/dest/src/a.txt")));
    }

    [Fact]
    public void CopyFileCatalog_overwrites_only_when_asked()
    {
        var from = Write("from.txt", "new");
        var to = Write("out/from.txt", "old");

        Write("tree/from.txt", "kept");
        Write("out/tree/from.txt", "old");

        // A move that finds its target taken keeps the source, a file as well as a folder.
        ScriptRun.Run(
            Files(nameof(CopyFileCatalog)).Set("PathFrom", from).Set("PathTo", P("out")).Set("WithDeleteFrom", true),
            Files(nameof(CopyFileCatalog)).Set("PathFrom", P("tree")).Set("PathTo", P("out")).Set("WithDeleteFrom", true));
        Assert.Equal("old", File.ReadAllText(to));
        Assert.True(File.Exists(from));
        Assert.Equal("kept", File.ReadAllText(P("tree/from.txt")));

        ScriptRun.Run(Files(nameof(CopyFileCatalog)).Set("PathFrom", from).Set("PathTo", P("out")).Set("WithDeleteTo", true));
        Assert.Equal("new", File.ReadAllText(to));
    }

    [Fact]
    public void ZipFiles_with_a_password_unzips_with_it_and_not_without()
    {
        var a = Write("src/a.txt", "alpha");
        Write("src/sub/b.txt", "beta");

        ScriptRun.Run(
            Files(nameof(ZipFiles)).Expr("ListOfFooldersFiles", $"new List<string> {{ @\"{a}\", @\"{P("src/sub")}\" }}")
                .Set("ZipFilePath", P("out/p.zip")).Set("Password", "pw"),
            Files(nameof(UnZipFiles)).Set("ZipFilePath", P("out/p.zip")).Set("ExtractFolder", P("x")).Set("Password", "pw"));

        Assert.Equal("alpha", File.ReadAllText(P("x/a.txt")));
        Assert.Equal("beta", File.ReadAllText(P("x/b.txt")));
        // A wrong password fails and extracts no file with the right text. ZipCrypto's header check lets one through
        // about 1 time in 256 (each zip gets a random header), and the data fails then: of a few, one is told as bad.
        Exception? ex = null;
        for (var i = 0; i < 5 && ex is not FormatException; i++)
        {
            var folder = P("y" + i);
            ex = Record.Exception(() => ScriptRun.Run(
                Files(nameof(UnZipFiles)).Set("ZipFilePath", P("out/p.zip")).Set("ExtractFolder", folder).Set("Password", "wrong" + i)));
            Assert.NotNull(ex);
            var texts = Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToList() : [];
            Assert.DoesNotContain("alpha", texts);
            Assert.DoesNotContain("beta", texts);
        }

        Assert.Equal(FilesResources.UnZipFiles_BadPasswordError, Assert.IsType<FormatException>(ex).Message);
    }

    [Fact]
    public void ZipFiles_splits_by_size_and_the_parts_unzip()
    {
        var data = new byte[3 * 1048576];
        new Random(7).NextBytes(data);
        File.WriteAllBytes(P("big.bin"), data);

        ScriptRun.Run(
            Files(nameof(ZipFiles)).Set("ListOfFooldersFiles", new List<string> { P("big.bin") })
                .Set("ZipFilePath", P("split/s.zip")).Set("SizeLimit", 1),
            Files(nameof(UnZipFiles)).Set("ZipFilePath", P("split/s.zip")).Set("ExtractFolder", P("x")));

        Assert.Equal(new[] { "s.z01", "s.z02", "s.z03", "s.zip" }, Directory.GetFiles(P("split")).Select(Path.GetFileName).Order());
        Assert.Equal(data, File.ReadAllBytes(P("x/big.bin")));

        // A limit of 2 GB or more leaves this file in one part.
        ScriptRun.Run(Files(nameof(ZipFiles)).Set("ListOfFooldersFiles", new List<string> { P("big.bin") })
            .Set("ZipFilePath", P("whole/w.zip")).Set("SizeLimit", 3000));
        Assert.Equal(new[] { "w.zip" }, Directory.GetFiles(P("whole")).Select(Path.GetFileName));
    }

    [Fact]
    public void UnZipFiles_extracts_tar_and_gz()
    {
        Write("src/a.txt", "alpha");
        Write("src/sub/b.txt", "beta");
        Shell("tar", "-cf", P("t.tar"), "-C", P("src"), ".");
        File.Copy(P("t.tar"), P("g.tar"));
        Shell("gzip", P("g.tar"));

        ScriptRun.Run(
            Files(nameof(UnZipFiles)).Set("ZipFilePath", P("t.tar")).Set("ExtractFolder", P("xt")),
            Files(nameof(UnZipFiles)).Set("ZipFilePath", P("g.tar.gz")).Set("ExtractFolder", P("xg")));

        Assert.Equal("beta", File.ReadAllText(P("xt/sub/b.txt")));
        Assert.Equal(File.ReadAllBytes(P("t.tar")), File.ReadAllBytes(P("xg/g.tar")));
    }

    [Fact]
    public void The_README_example_script_writes_zips_and_lists_a_folder()
    {
        var script = new FileSaver(Path.Combine(AppContext.BaseDirectory, "files.evvivio")).ReadScript(out var error)!;
        Assert.Null(error);
        script.Params.Single(p => p.Name == "folder").Value = P("demo");
        var log = new List<string>();

        ScriptRun.Run(script, log);

        Assert.Equal("Hello from a script", File.ReadAllText(P("demo/hello.txt")));
        Assert.Equal(new[] { "hello.txt, hello.zip" }, log);
    }

    private static void Shell(string file, params string[] args)
    {
        using var process = Process.Start(file, args);
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }
}
