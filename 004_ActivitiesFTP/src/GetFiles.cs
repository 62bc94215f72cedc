/*
 * Lists entries under a server folder into the Files output. Without SearchInSubfolders, the list
 * holds the names of one NLST call on DirectoryPath. With it, a lazy recursive walk sends one
 * listing per folder it meets and collects only the entries that have an extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizableScreenName("GetFiles_ScreenName", typeof(Resources))]
    [LocalizableDescription("GetFiles_Description", typeof(Resources))]
    [LocalizableRepresentation("GetFiles_Representation", typeof(Resources))]
    [ImageAttribute(typeof(GetFiles), "Activities.FTP.Icons.get_files.svg")]
    [PathIndex(170, 20)]
    internal class GetFiles : FTPBase
    {
        [LocalizableScreenName("GetFiles_DirectoryPath_ScreenName", typeof(Resources))]
        [LocalizableDescription("GetFiles_DirectoryPath_Description", typeof(Resources))]
        [IsRequired(true)]
        public string DirectoryPath { get; set; }

        [LocalizableScreenName("GetFiles_SearchInSubfolders_ScreenName", typeof(Resources))]
        [LocalizableDescription("GetFiles_SearchInSubfolders_Description", typeof(Resources))]
        public bool SearchInSubfolders { get; set; }

        [LocalizableScreenName("GetFiles_ListFiles_ScreenName", typeof(Resources))]
        [LocalizableDescription("GetFiles_ListFiles_Description", typeof(Resources))]
        [IsOut(true, false)]
        public List<string> Files { get; set; }

        public override void Execute(int? optionID)
        {
            // The recursive walk is a lazy iterator, so ToList runs every listing request during
            // Execute.
            Files = SearchInSubfolders ? GetFilesListRecursively(DirectoryPath).ToList() : GetFilesList(DirectoryPath);
        }

        /// <summary>
        /// Получает рекурсивно список файлов и папок.
        /// </summary>
        /// <param name="path">Путь к папке.</param>
        private IEnumerable<string> GetFilesListRecursively(string path)
        {
            foreach (string item in GetFilesList(path))
            {
                // An entry counts as a file only when it has an extension. Any other entry is
                // listed again as a folder.
                if (!string.IsNullOrWhiteSpace(System.IO.Path.GetExtension(item)))
                    yield return item;
                else
                {
                    // Recursion depth follows folder depth, and the results of each subfolder are
                    // yielded in listing order.
                    foreach (string itemFolder in GetFilesListRecursively(item))
                        yield return itemFolder;
                }
            }
        }

        /// <summary>
        /// Добавляет информацию about login & password для FTP сервера. 
        /// </summary>
        /// <param name="request">Запрос FtpWebRequest.</param>
        private FtpWebRequest AddCredentialInfoToRequest(FtpWebRequest request)
        {
            // Applies the same credential and SSL rules as the other activities and returns the
            // same request, so it can wrap CreateRequest inline.
            if (!AnonymousLogin)
                request.Credentials = new NetworkCredential(Login, Password);
            if (Ssl)
                request.EnableSsl = true;

            return request;
        }

        /// <summary>
        /// Получает список файлов и папок.
        /// </summary>
        /// <param name="path">Путь к папке.</param>
        private List<string> GetFilesList(string path)
        {
            //Обработка пути.
            path = "/" + String.Join('/', path.Split('/').Where(x => !string.IsNullOrWhiteSpace(x)));

            // Local function that reads the whole listing as text and turns each line into a path
            // built from the normalized path captured from the enclosing method.
            List<string> GetData(FtpWebRequest requestFile)
            {
                using (WebResponse response = requestFile.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(responseStream))
                {
                    string result = sr.ReadToEnd();
                    // Each name is joined to the part of path before its last slash. For example,
                    // path "/a/b" and entry "e" give "/a/e", and path "/a" and entry "e" give
                    // "/e".
                    int lastIndexOfFolder = path.LastIndexOf('/');
                    // FTP ends each line with CRLF: splits on both characters and drops empty
                    // entries, so an empty listing gives an empty list.
                    return result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(name => path.Remove(lastIndexOfFolder) + '/' + name).ToList();
                }
            }

            // Empty segments are already removed here, so "a//b/" arrives as "/a/b".
            FtpWebRequest request = AddCredentialInfoToRequest(FTPHelper.CreateRequest(Server, path, Port));

            // NLST returns bare names, one per line, with no size or type details.
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            return GetData(request);
        }
    }
}
