/*
 * Creates one directory on the server at DirectoryPath by sending MKD with the base connection
 * settings.
 */
using System.Net;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizableScreenName("FolderAdd_ScreenName", typeof(Resources))]
    [LocalizableDescription("FolderAdd_Description", typeof(Resources))]
    [LocalizableRepresentation("FolderAdd_Representation", typeof(Resources))]
    [ImageAttribute(typeof(FolderAdd), "Activities.FTP.Icons.folder_add.svg")]
    [PathIndex(170, 10)]
    public class FolderAdd : FTPBase
    {
        [LocalizableScreenName("FolderAdd_DirectoryPath_ScreenName", typeof(Resources))]
        [LocalizableDescription("FolderAdd_DirectoryPath_Description", typeof(Resources))]
        [IsRequired(true)]
        public string DirectoryPath { get; set; }

        public override void Execute(int? optionID)
        {
            // CreateRequest cleans the path by trimming its slashes before it is added to the
            // Server URI.
            FtpWebRequest request = FTPHelper.CreateRequest(Server, DirectoryPath, Port);
            if (!AnonymousLogin)
                request.Credentials = new NetworkCredential(Login, Password);
            if (Ssl)
                request.EnableSsl = true;

            request.Method = WebRequestMethods.Ftp.MakeDirectory;

            // The command is sent when the response is requested, so an error reply from the
            // server surfaces here as a WebException.
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                response.Close();
            }
        }
    }
}
