using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Activities.FTP
{
    /// <summary>
    /// Используется для вспомагательных операций в активностях для FTP.
    /// </summary>
    internal static class FTPHelper
    {
        /// <summary>
        /// Создание URI для всех FTP активностей.
        /// </summary>
        /// <param name="Server">Сервер.</param>
        /// <param name="path">Путь к файлу/папке.</param>
        /// <param name="port">Номер порта.</param>
        private static UriBuilder CreateURI(string Server, string path, int port)
        {
            // UriBuilder parses a Server without a scheme as http. The scheme is forced to ftp
            // below, so a bare host and a full address both work.
            UriBuilder uriBuilder = new UriBuilder(Server);

            // This replaces any path given in Server, so only its host and port are kept.
            uriBuilder.Path = path;

            if (port > 0)
                uriBuilder.Port = port;
            else if (uriBuilder.Uri.IsDefaultPort)
                uriBuilder.Port = -1;

            uriBuilder.Scheme = Uri.UriSchemeFtp;

            return uriBuilder;
        }

        /// <summary>
        /// Обработка пути к файлу/папке.
        /// </summary>
        /// <param name="path">Путь к файлу/папке.</param>
        private static string PrepearPath(string path)
        {
            #region Example

            //ftp://test/

            //ftp://test

            //ftp://test:port/folder/

            //ftp://test:port/folder

            //ftp://test:port//folder/

            //ftp://test/folder//

            //ftp://test://folder/

            //ftp://test/folder/

            //ftp://:/folder

            //ftp://:port/folder

            //ftp://test://folder

            //ftp://test:port///folder

            //ftp://test/folder///music

            //ftp://

            #endregion Example

            return Regex.Replace(path, @"(ftp:\/)[^a-zA-ZА-Яая]*?(\d|:|\/)\/", "").Trim('/');
        }

        /// <summary>
        /// Создание запроса FtpWebRequest для всех FTP активностей.
        /// </summary>
        /// <param name="Server">Сервер.</param>
        /// <param name="path">Путь к файлу/папке.</param>
        /// <param name="port">Номер порта.</param>
        public static FtpWebRequest CreateRequest(string Server, string path, int port)
        {
            path = PrepearPath(path);
            return (FtpWebRequest)WebRequest.Create(CreateURI(Server, path, port).Uri);
        }

        /// <summary>
        /// Получает путь к файлу.
        /// </summary>
        /// <param name="pathToDownload">В какой путь скачать файл.</param>
        /// <param name="pathFile">Путь к файлу.</param>
        public static string PrepearPathOnDesctop(string pathToDownload, string pathFile)
        {
            // With the file "docs/a.txt": "C:\out\" gives "C:\out\a.txt", "C:\out\b.csv" gives
            // "C:\out\b.txt", and "C:\out\data" gives "C:\out\data\a.txt" if that local folder
            // exists, else "C:\out\data.txt".
            if (string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(pathToDownload)))
                return Path.Combine(pathToDownload, Path.GetFileName(pathFile));

            // Any dot in the last segment counts as an extension, so "v1.2" is treated as a file
            // name.
            if (!String.IsNullOrEmpty(Path.GetExtension(pathToDownload)))
                return Path.ChangeExtension(pathToDownload, Path.GetExtension(pathFile));

            // This is reached only for a name without an extension, and existence is checked on
            // the local disk.
            if (Directory.Exists(pathToDownload))
                return Path.Combine(pathToDownload, Path.GetFileName(pathFile));

            else
                return Path.ChangeExtension(pathToDownload, Path.GetExtension(pathFile));
        }

        /// <summary>
        /// The same target for a path on the server: a name without an extension is looked up as a
        /// folder on the activity's server, not on the local disk.
        /// </summary>
        public static string PrepearPathOnServer(FTPBase activity, string pathOnServer, string pathFile)
        {
            if (!string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(pathOnServer)) && string.IsNullOrEmpty(Path.GetExtension(pathOnServer)))
            {
                FtpWebRequest folderRequest = CreateRequest(activity.Server, pathOnServer, activity.Port);
                if (!activity.AnonymousLogin)
                    folderRequest.Credentials = new NetworkCredential(activity.Login, activity.Password);
                if (activity.Ssl)
                    folderRequest.EnableSsl = true;

                return FolderExist(folderRequest)
                    ? Path.Combine(pathOnServer, Path.GetFileName(pathFile))
                    : Path.ChangeExtension(pathOnServer, Path.GetExtension(pathFile));
            }

            return PrepearPathOnDesctop(pathOnServer, pathFile);
        }

        /// <summary>
        /// Проверяет, существует ли файл в папке на FTP.
        /// </summary>
        /// <param name="request">Запрос FtpWebRequest.</param>
        public static bool FileExist(FtpWebRequest request)
        {
            try
            {
                // Each FtpWebRequest can be sent only once, so the caller must pass a request made
                // just for this check.
                request.Method = WebRequestMethods.Ftp.GetFileSize;
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // A 550 reply to SIZE means there is no such file. Other FTP errors are rethrown
                // with only the message.
                if (ex.Response is FtpWebResponse ftpResponse && ftpResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    return false;
                else
                    throw new WebException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Проверяет, существует ли папка на FTP.
        /// </summary>
        /// <param name="request">Запрос FtpWebRequest.</param>
        public static bool FolderExist(FtpWebRequest request)
        {
            try
            {
                // A 550 or 450 reply to LIST means the folder is missing; any other error
                // propagates unchanged.
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex) when (ex.Response is FtpWebResponse ftpResponse && (ftpResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable || ftpResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailableOrBusy))
            {
                return false;
            }
        }

        /// <summary>
        /// Удаляет файл на FTP.
        /// </summary>
        /// <param name="request">Запрос FtpWebRequest.</param>
        public static void FileDelete(FtpWebRequest request)
        {
            // DELE. Errors surface as a WebException from GetResponse.
            request.Method = WebRequestMethods.Ftp.DeleteFile;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                response.Close();
            }
        }

        /// <summary>
        /// Удаляет папку на FTP.
        /// </summary>
        ///  <param name="request">Запрос FtpWebRequest.</param>
        public static void FolderDelete(FtpWebRequest request)
        {
            // RMD. Errors surface as a WebException from GetResponse.
            request.Method = WebRequestMethods.Ftp.RemoveDirectory;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                response.Close();
            }
        }
    }
}
