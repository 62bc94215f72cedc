/*
 * Uploads one local file to the server. It checks that the file exists and resolves the remote
 * target, which may query the server to see whether RemotePath is a folder. It then sends the
 * file's bytes with a known content length.
 */
using System.IO;
using System.Net;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizableScreenName("FileUpload_ScreenName", typeof(Resources))]
    [LocalizableDescription("FileUpload_Description", typeof(Resources))]
    [LocalizableRepresentation("FileUpload_Representation", typeof(Resources))]
    [ImageAttribute(typeof(FileUpload), "Activities.FTP.Icons.file_upload.svg")]
    [PathIndex(170, 50)]
    internal class FileUpload : FTPBase
    {
        [LocalizableScreenName("FileUpload_Removepath_ScreenName", typeof(Resources))]
        [LocalizableDescription("FileUpload_Removepath_Description", typeof(Resources))]
        [IsRequired(true)]
        public string RemotePath { get; set; }

        [LocalizableScreenName("FileUpload_FilePath_ScreenName", typeof(Resources))]
        [LocalizableDescription("FileUpload_FilePath_Description", typeof(Resources))]
        [IsFilePathChooser(FileType.file, true)]
        [IsRequired(true)]
        public string FilePath { get; set; }

        public override void Execute(int? optionID)
        {
            // Stops before any network call when the local file is missing.
            if (!File.Exists(FilePath))
                throw new FileNotFoundException(FilePath);

            FileInfo fileInfo = new FileInfo(FilePath);
            // Here the helper builds the remote target. A RemotePath that is a folder on the server
            // gets the local file name appended; otherwise it takes the local file's extension.
            string targetPath = FTPHelper.PrepearPathOnServer(this, RemotePath, FilePath);
            // A new request is built for the resolved target. The folder check inside
            // PrepearPathOnServer used its own request, and an FtpWebRequest is sent only once.
            FtpWebRequest request = FTPHelper.CreateRequest(Server, targetPath, Port);
            if (!AnonymousLogin)
                request.Credentials = new NetworkCredential(Login, Password);
            if (Ssl)
                request.EnableSsl = true;

            request.Method = WebRequestMethods.Ftp.UploadFile;
            // The exact byte count of the local file is declared before the request stream is
            // opened.
            request.ContentLength = fileInfo.Length;

            // The local file is opened before the upload connection, so a file that cannot be read
            // fails first.
            using (FileStream fileStream = fileInfo.OpenRead())
            {
                using (Stream requestStream = request.GetRequestStream())
                {
                    fileStream.CopyTo(requestStream);
                }
            }
        }
    }
}
