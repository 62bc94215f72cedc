/*
 * Extracts an archive into a folder, picking the extraction path by the archive's file extension.
 * Execute checks that the archive exists and creates the target folder, then hands .zip files to
 * DotNetZip and .7z, .gz, .rar and .tar files to SharpCompress through one shared loop. The
 * SharpCompress path overwrites existing files, while the .zip path stops on the first file that
 * already exists. The .zip path also needs an encoding for entry names, which defaults to the
 * CP866 code page.
 */
using System.Drawing;
using System.Text;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using Ionic.Zip;
using SharpCompress.Archives;
using SharpCompress.Archives.GZip;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Archives.Tar;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Activities.Files;

[LocalizableScreenName("UnZipFiles_ScreenName", typeof(Properties.Resources))]
[LocalizableRepresentation("UnZipFiles_Representation", typeof(Properties.Resources))]
[LocalizableDescription("UnZipFiles_Description", typeof(Properties.Resources))]
[Image(typeof(UnZipFiles), "Activities.Files.Icons.unzip_files.svg")]
[SuggestedForFileTypes("ZipFilePath", ".7z", ".gz", ".rar", ".tar", ".zip")]
[PathIndex(120, 80)]
public class UnZipFiles : FilesActivityBase
{
    [IsFilePathChooser(FileType.OpenFile)]
    [IsRequired]
    [LocalizableScreenName("UnZipFiles_ListOfFooldersFiles_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("UnZipFiles_ListOfFooldersFiles_Description", typeof(Properties.Resources))]
    public string ZipFilePath { get; set; }
    
    [IsFilePathChooser(FileType.Folder)]
    [IsRequired]
    [LocalizableScreenName("UnZipFiles_ExtractFolder_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("UnZipFiles_ExtractFolder_Description", typeof(Properties.Resources))]
    public string ExtractFolder { get; set; }
    
    [LocalizableScreenName("ZipFiles_Password_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("UnZipFiles_Password_Description", typeof(Properties.Resources))]
    public string Password { get; set; }
    
    [LocalizableScreenName("ZipFiles_EncodingType_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("ZipFiles_EncodingType_Description", typeof(Properties.Resources))]
    public string EncodingType { get; set; }
    
    /// <summary>
    /// Checks the inputs, then picks the extractor; any extension outside the five listed throws
    /// before the archive is opened.
    /// </summary>
    public override void Execute(int? optionID)
    {
        if (!File.Exists(ZipFilePath))
        {
            throw new FileNotFoundException(null, ZipFilePath);
        }

        // CreateDirectory also creates any missing parent folders, so a nested target path works.
        if (!Directory.Exists(ExtractFolder))
        {
            Directory.CreateDirectory(ExtractFolder);
        }

        // Lower-casing lets "Data.ZIP" match ".zip"; for "logs.tar.gz" only the last extension,
        // ".gz", is returned, so it takes the GZip branch.
        var ext = Path.GetExtension(ZipFilePath).ToLowerInvariant();
        switch (ext)
        {
            case ".7z":
                // Each Open method group is converted to the factory delegate, which selects its
                // overload that takes a stream and reader options.
                ExtractArchive(SevenZipArchive.Open);
                break;
            case ".gz":
                ExtractArchive(GZipArchive.Open);
                break;
            case ".rar":
                ExtractArchive(RarArchive.Open);
                break;
            case ".tar":
                ExtractArchive(TarArchive.Open);
                break;
            case ".zip":
                ExtractZipFile(ZipFilePath, ExtractFolder);
                break;
            default:
                throw new InvalidOperationException(string.Format(Properties.Resources.UnZipFiles_UnsupportedFormat, ext));
        }
    }

    /// <summary>
    /// Resolves the name encoding from EncodingType, opens the archive with it, and rewraps
    /// password and argument errors as FormatException with a localized message.
    /// </summary>
    private void ExtractZipFile(string archivePath, string outFolder)
    {
        Encoding inputEncoding;
        if (string.IsNullOrEmpty(EncodingType))
        {
            inputEncoding = VALVINOR.CodePageEncodings.CP866;
        }
        else
        {
            try
            {
                inputEncoding = Encoding.GetEncoding(EncodingType);
            }
            catch (ArgumentException ex)
            {
                // Unknown encoding names raise ArgumentException in Encoding.GetEncoding and are
                // reported here as a format error naming the value entered.
                throw new FormatException(string.Format(Properties.Resources.ZipFiles_EncodingInput_Exception, EncodingType), ex);
            }
        }

        using var zip = new ZipFile(archivePath, inputEncoding);
        // A blank or whitespace-only password is not set, so archives without encryption open
        // normally.
        if (!string.IsNullOrWhiteSpace(Password))
        {
            zip.Password = Password;
        }

        zip.Encryption = EncryptionAlgorithm.PkzipWeak;
        // DotNetZip writes its progress messages to the console.
        zip.StatusMessageTextWriter = Console.Out;
        try
        {
            // Throw makes extraction fail when a target file already exists instead of replacing
            // it.
            zip.ExtractAll(outFolder, ExtractExistingFileAction.Throw);
        }
        catch (BadPasswordException badPas)
        {
            throw new FormatException(Properties.Resources.UnZipFiles_BadPasswordError, badPas);
        }
        catch (ArgumentException arex)
        {
            throw new FormatException(string.Format(Properties.Resources.UnZipFiles_Extract_Exception, archivePath), arex);
        }
    }

    /// <summary>
    /// Shared extraction loop for the SharpCompress formats; the factory receives the open file
    /// stream and the password, which is passed on even when null.
    /// </summary>
    private void ExtractArchive(Func<Stream, ReaderOptions, IArchive> factory)
    {
        using var stream = File.OpenRead(ZipFilePath);
        using var archive = factory(stream, new ReaderOptions { Password = Password });
        // ExtractFullPath keeps each entry's folder structure under ExtractFolder, and Overwrite
        // replaces files that already exist there.
        var options = new ExtractionOptions { ExtractFullPath = true, Overwrite = true };
        foreach (var entry in archive.Entries)
        {
            entry.WriteToDirectory(ExtractFolder, options);
        }
    }
}
