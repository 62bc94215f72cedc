/*
 * Checks whether a file (option 0) or a directory (any other option) exists at FileDirectoryPath
 * on the server and writes the answer to Result.
 */
using System.Net;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizableScreenName("PathExist_ScreenName", typeof(Resources))]
    [LocalizableDescription("PathExist_Description", typeof(Resources))]
    [LocalizableOptionList(typeof(Resources), nameof(Resources.PathExist_Option1), nameof(Resources.PathExist_Option2))]
    [LocalizableOptionsDescriptions(typeof(Resources), nameof(Resources.PathExist_Option1_Description), nameof(Resources.PathExist_Option2_Description))]
    [ImageAttribute(typeof(PathExists), "Activities.FTP.Icons.path_exists.svg")]
    [PathIndex(170, 30)]
    public class PathExists : FTPBase
    {
        [LocalizableScreenName("PathExist_FileDirectoryPath_ScreenName", typeof(Resources))]
        [LocalizableDescription("PathExist_FileDirectoryPath_Description", typeof(Resources))]
        [IsRequired(true)]
        public string FileDirectoryPath { get; set; }

        /// <summary>
        /// Output value set by Execute. It is left unchanged when the check throws.
        /// </summary>
        [LocalizableScreenName("PathExist_Result_ScreenName", typeof(Resources))]
        [LocalizableDescription("PathExist_Result_Description", typeof(Resources))]
        [IsOut(true, false)]
        public bool Result { get; set; }

        public override void Execute(int? optionID)
        {
            FtpWebRequest request = FTPHelper.CreateRequest(Server, FileDirectoryPath, Port);
            if (!AnonymousLogin)
                request.Credentials = new NetworkCredential(Login, Password);
            if (Ssl)
                request.EnableSsl = true;

            // The file check sends SIZE and gives false only on a 550 reply. Any other web error
            // is thrown again as a new WebException with just the message. The folder check sends
            // LIST and gives false on 550 or 450, and it lets other errors through.
            if (optionID == 0)
                Result = FTPHelper.FileExist(request);
            else
                Result = FTPHelper.FolderExist(request);
        }

        /// <summary>
        /// Same option test as Execute, so a null option shows the directory text.
        /// </summary>
        public override string GetRepresentation(int? optionID)
        {
            if (optionID == 0)
                return Resources.PathExist_Result_Representation_Option1;
            else
                return Resources.PathExist_Result_Representation_Option2;
        }
    }
}
