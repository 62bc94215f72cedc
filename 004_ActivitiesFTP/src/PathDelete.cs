/*
 * Deletes either a file or a directory on the server at FileDirectoryPath, chosen by the option.
 * GetRepresentation picks its text with the same test, so the shown text and the action stay in
 * step.
 */
using System.Net;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizableScreenName("PathDelete_ScreenName", typeof(Resources))]
    [LocalizableDescription("PathDelete_Description", typeof(Resources))]
    [LocalizableOptionList(typeof(Resources), nameof(Resources.PathDelete_Option1), nameof(Resources.PathDelete_Option2))]
    [LocalizableOptionsDescriptions(typeof(Resources), nameof(Resources.PathDelete_Option1_Description), nameof(Resources.PathDelete_Option2_Description))]
    [ImageAttribute(typeof(PathDelete), "Activities.FTP.Icons.path_delete.svg")]
    [PathIndex(170, 70)]
    public class PathDelete : FTPBase
    {
        [LocalizableScreenName("PathDelete_FileDirectoryPath_ScreenName", typeof(Resources))]
        [LocalizableDescription("PathDelete_FileDirectoryPath_Description", typeof(Resources))]
        [IsRequired(true)]
        public string FileDirectoryPath { get; set; }

        public override void Execute(int? optionID)
        {
            // The request is built before the option is read, and the matching helper sets its
            // Method, DELE or RMD.
            FtpWebRequest request = FTPHelper.CreateRequest(Server, FileDirectoryPath, Port);
            if (!AnonymousLogin)
                request.Credentials = new NetworkCredential(Login, Password);
            if (Ssl)
                request.EnableSsl = true;

            // Only option 0 deletes a file. Option 1 and a null option both remove a directory.
            if (optionID == 0)
                FTPHelper.FileDelete(request);
            else
                FTPHelper.FolderDelete(request);
        }

        /// <summary>
        /// Uses the same test as Execute, so a null option also shows the directory text.
        /// </summary>
        public override string GetRepresentation(int? optionID)
        {
            if (optionID == 0)
                return Resources.PathDelete_Result_Representation_Option1;
            else
                return Resources.PathDelete_Result_Representation_Option2;
        }
    }
}
