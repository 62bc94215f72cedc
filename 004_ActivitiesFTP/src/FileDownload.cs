/*
 * Downloads one server file to the local disk. It works out the local target from FolderPath and
 * the remote name, builds a request with the base connection settings, and streams the response
 * into a newly created local file.
 */
using System.IO;
using System.Net;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizableScreenName("FileDownload_ScreenName", typeof(Resources))]
    [LocalizableDescription("FileDownload_Description", typeof(Resources))]
    [LocalizableRepresentation("FileDownload_Representation", typeof(Resources))]
    [ImageAttribute(typeof(FileDownload), "Activities.FTP.Icons.file_download.svg")]
    [PathIndex(170, 40)]
    public class FileDownload : FTPBase
    {
        [LocalizableScreenName("FileDownload_FileDirectoryPath_ScreenName", typeof(Resources))]
        [LocalizableDescription("FileDownload_FileDirectoryPath_Description", typeof(Resources))]
        [IsRequired(true)]
        public string FileDirectoryPath { get; set; }

        [LocalizableScreenName("FileDownload_FolderPath_ScreenName", typeof(Resources))]
        [LocalizableDescription("FileDownload_FolderPath_Description", typeof(Resources))]
        [IsFilePathChooser(FileType.directory, true)]
        [IsRequired(true)]
        public string FolderPath { get; set; }

        public override void Execute(int? optionID)
        {
            // For example, an existing folder "C:\out" and a remote "/a/b.txt" give
            // "C:\out\b.txt". If FolderPath has an extension, only that extension is replaced with
            // the remote file's extension.
            string pathOnDesctop = FTPHelper.PrepearPathOnDesctop(FolderPath, FileDirectoryPath);
            FtpWebRequest request = FTPHelper.CreateRequest(Server, FileDirectoryPath, Port);
            if (!AnonymousLogin)
                request.Credentials = new NetworkCredential(Login, Password);
            if (Ssl)
                request.EnableSsl = true;

            // No Method is set, so FtpWebRequest uses its default method, which is a file
            // download.
            using (WebResponse response = request.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    // File.Create truncates any file already at that path.
                    using (FileStream file = File.Create(pathOnDesctop))
                    {
                        responseStream.CopyTo(file);
                    }
                };
            };
        }
    }
}
