/*
 * Builds an archive from a list of files and folders, with optional password, segment size and
 * entry-name encoding. Execute first prepares the target path, then resolves the encoding (the
 * CP866 code page by default) and configures a DotNetZip archive. It adds each listed path,
 * checking that it exists, and saves to ZipFilePath.
 */
using System.Drawing;
using System.Text;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using Category=VALVINOR.Core.Attributes.CategoryAttribute;

namespace Activities.Files;

[LocalizableScreenName("ZipFiles_ScreenName", typeof(Properties.Resources))]
[LocalizableRepresentation("ZipFiles_Representation", typeof(Properties.Resources))]
[LocalizableDescription("ZipFiles_Description", typeof(Properties.Resources))]
[Image(typeof(ZipFiles), "Activities.Files.Icons.zip_files.svg")]
[PathIndex(120, 90)]
public class ZipFiles : FilesActivityBase
{
    /// <summary>
    /// Converts the SizeLimit megabytes to bytes, since 1 MB equals 1024 × 1024 bytes.
    /// </summary>
    private const int MegabyteToByte = 1048576;
    
    [LocalizableScreenName("ZipFiles_ListOfFooldersFiles_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("ZipFiles_ListOfFooldersFiles_Description", typeof(Properties.Resources))]
    [IsRequired]
    public IEnumerable<string> ListOfFooldersFiles { get; set; }
    
    [LocalizableScreenName("ZipFiles_ZipFilePath_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("ZipFiles_ZipFilePath_Description", typeof(Properties.Resources))]
    [IsFilePathChooser(FileType.SaveFile)]
    [IsRequired]
    public string ZipFilePath { get; set; }
    
    [LocalizableScreenName("ZipFiles_Password_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("ZipFiles_Password_Description", typeof(Properties.Resources))]
    public string Password { get; set; }
    
    [LocalizableScreenName("ZipFiles_SizeLimit_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("ZipFiles_SizeLimit_Description", typeof(Properties.Resources))]
    public int SizeLimit { get; set; }
    
    [LocalizableScreenName("ZipFiles_EncodingType_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("ZipFiles_EncodingType_Description", typeof(Properties.Resources))]
    public string EncodingType { get; set; }
    
    public override void Execute(int? optionID)
    {
        // Runs before the encoding check, so the parent folder and an empty file exist even if a
        // later step throws.
        CreateFolderAndZip();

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
                // An unknown encoding name becomes a FormatException that names the value entered.
                throw new FormatException(string.Format(Properties.Resources.ZipFiles_EncodingInput_Exception, EncodingType), ex);
            }
        }
        
        using var zip = new Ionic.Zip.ZipFile(inputEncoding);
        
        if (!string.IsNullOrWhiteSpace(Password))
        {
            zip.Password = Password;
        }
        
        // A limit of zero or below leaves the archive in one piece; a positive value turns on
        // segmentation.
        if (SizeLimit > default(int))
        {
            // The cast to long comes first so the product cannot overflow int: 5 gives 5 × 1048576
            // = 5242880 bytes, while 2048 × 1048576 would exceed int.MaxValue if multiplied as
            // int.
            zip.MaxOutputSegmentSize64 = (long)SizeLimit * MegabyteToByte;
        }

        foreach (var file in ListOfFooldersFiles)
        {
            // Checked per item, so one missing path stops the whole archive before Save writes
            // anything.
            if (!(Directory.Exists(file) || File.Exists(file)))
            {
                throw new FileNotFoundException(Properties.Resources.FileNotFound_Exception, file);
            }

            if (Directory.Exists(file))
            {
                zip.AddDirectory(file);
            }
            else
            {
                // The empty directory path places each single file at the root of the archive,
                // without its source folders.
                zip.AddFile(file, "");
            }
        }
        // Save writes the finished archive over the placeholder file created earlier.
        zip.Save(ZipFilePath);
    }

    /// <summary>
    /// Makes sure the parent folder exists and that a file sits at ZipFilePath; a bare file name
    /// has an empty directory part and skips folder creation.
    /// </summary>
    private void CreateFolderAndZip()
    {
        var directoryToCreate = Path.GetDirectoryName(ZipFilePath);
        if (!Directory.Exists(directoryToCreate) && !string.IsNullOrEmpty(directoryToCreate))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ZipFilePath)!);
        }
                
        if (!File.Exists(ZipFilePath))
        {
            // Close releases the handle that File.Create returns, so that Save can open the same
            // path afterwards.
            File.Create(ZipFilePath).Close();
        }
    }
}
