using System.IO;
using System.Net;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizableScreenName("PathCopy_ScreenName", typeof(Resources))]
    [LocalizableDescription("PathCopy_Description", typeof(Resources))]
    [LocalizableRepresentation("PathCopy_Result_Representation_Option1", typeof(Resources))]
    [ImageAttribute(typeof(PathCopy), "Activities.FTP.Icons.path_copy.svg")]
    [PathIndex(170, 60)]
    public class PathCopy : FTPBase
    {
        [LocalizableScreenName("PathCopy_Overwrite", typeof(Resources))]
        [LocalizableDescription("PathCopy_Overwrite_Description", typeof(Resources))]
        public bool Overwrite { get; set; }

        [LocalizableScreenName("PathCopy_FileDirectoryPath_ScreenName", typeof(Resources))]
        [LocalizableDescription("PathCopy_FileDirectoryPath_Description", typeof(Resources))]
        [IsRequired(true)]
        public string FileDirectoryPath { get; set; }

        [LocalizableScreenName("PathCopy_FileDirectoryPathNew_ScreenName", typeof(Resources))]
        [LocalizableDescription("PathCopy_FileDirectoryPathNew_Description", typeof(Resources))]
        [IsRequired(true)]
        public string FileDirectoryPathNew { get; set; }

        [LocalizableScreenName("PathCopy_DeleteOldFile_ScreenName", typeof(Resources))]
        [LocalizableDescription("PathCopy_DeleteOldFile_Description", typeof(Resources))]
        public bool DeleteOldFile { get; set; }

        public override void Execute(int? optionID)
        {
            // The target is built as in FileUpload. A FileDirectoryPathNew that is a folder on the
            // server gets the source file name; otherwise it takes the source extension.
            string targetPath = FTPHelper.PrepearPathOnServer(this, FileDirectoryPathNew, FileDirectoryPath);
            // There are three requests because each FtpWebRequest is sent once: one reads the
            // source, one writes the target, and one checks whether the target exists.
            FtpWebRequest request = FTPHelper.CreateRequest(Server, FileDirectoryPath, Port);
            FtpWebRequest requestNewFile = FTPHelper.CreateRequest(Server, targetPath, Port);
            FtpWebRequest requestExistFile = FTPHelper.CreateRequest(Server, targetPath, Port);

            if (!AnonymousLogin)
            {
                request.Credentials = new NetworkCredential(Login, Password);
                requestNewFile.Credentials = request.Credentials;
                requestExistFile.Credentials = request.Credentials;
            }
            if (Ssl)
            {
                request.EnableSsl = true;
                requestNewFile.EnableSsl = true;
                requestExistFile.EnableSsl = true;
            }

            // Throws for any error other than 550, before anything is copied.
            bool isExist = FTPHelper.FileExist(requestExistFile);

            // Copies when the two paths differ as typed and the target is missing or Overwrite
            // is set. The raw strings are compared, not the built target.
            bool copy = (Overwrite || !isExist) && FileDirectoryPath != FileDirectoryPathNew;
            if (copy)
            {
                requestNewFile.Method = WebRequestMethods.Ftp.UploadFile;

                // The source is streamed straight into the upload with no local copy, so two
                // connections are open at once.
                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (Stream requestStream = requestNewFile.GetRequestStream())
                    responseStream.CopyTo(requestStream);
            }

            if (DeleteOldFile && copy)
            {
                // The first request was already sent, so DELE needs a fresh one. This runs only
                // when the copy above happened.
                request = FTPHelper.CreateRequest(Server, FileDirectoryPath, Port);
                if (!AnonymousLogin)
                    request.Credentials = new NetworkCredential(Login, Password);
                if (Ssl)
                    request.EnableSsl = true;
                FTPHelper.FileDelete(request);
            }
        }
    }
}
