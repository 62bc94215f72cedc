/*
 * Abstract base for the FTP activities that holds the connection settings: server, port, login,
 * password, anonymous flag and SSL flag. Each derived activity's Execute copies these onto every
 * FtpWebRequest it builds through FTPHelper.CreateRequest.
 */
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using Activities.FTP.Properties;

namespace Activities.FTP
{
    [LocalizablePath("Path", typeof(Resources))]
    [PlatformCompatibility(PlatformCompatibilityTypes.cloud, PlatformCompatibilityTypes.per_machine)]
    public abstract class FTPBase : Activity
    {
        [LocalizableScreenName("FTP_Server", typeof(Resources))]
        [LocalizableDescription("FTP_Server_Description", typeof(Resources))]
        [IsRequired(true)]
        public string Server { get; set; }

        /// <summary>
        /// Only a value above zero is applied. With zero, a port written into Server is kept, and
        /// otherwise the request uses the ftp scheme default.
        /// </summary>
        [LocalizableScreenName("FTP_Port", typeof(Resources))]
        [LocalizableDescription("FTP_Port_Description", typeof(Resources))]
        public int Port { get; set; }

        [LocalizableScreenName("FTP_Login", typeof(Resources))]
        [LocalizableDescription("FTP_Login_Description", typeof(Resources))]
        public string Login { get; set; }

        [LocalizableScreenName("FTP_Password", typeof(Resources))]
        [LocalizableDescription("FTP_Password_Description", typeof(Resources))]
        public string Password { get; set; }

        /// <summary>
        /// When true, Login and Password are ignored and the request gets no credentials from this
        /// code.
        /// </summary>
        [LocalizableScreenName("FTP_AnonymousLogin", typeof(Resources))]
        [LocalizableDescription("FTP_AnonymousLogin_Description", typeof(Resources))]
        public bool AnonymousLogin { get; set; }

        [LocalizableScreenName("FTP_Ssl", typeof(Resources))]
        [LocalizableDescription("FTP_Ssl_Description", typeof(Resources))]
        public bool Ssl { get; set; }

        protected FTPBase()
        {
        }
    }
}
