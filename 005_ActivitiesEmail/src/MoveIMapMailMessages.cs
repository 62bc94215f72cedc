/*
 * Moves one message or a list of messages from one folder of an IMAP mailbox to another. Execute
 * builds a cancellation token from the activity's own token and the optional TimeOut. It then
 * connects and logs in with either an OAuth2 credential or a password, opens the source folder for
 * writing, and passes each message to MoveMessage. A MimeMessage carries no server UID, so
 * MoveMessage finds the message again in two fetches: first by a two-hour date window, then by
 * exact Message-Id. The option ID chooses both the login mode and whether one message or the list
 * is moved.
 */
using MailKit;
using System;
using System.Collections.Generic;
using VALVINOR.Core.Attributes;
using Microsoft.Win32;
using Activities.Email.Properties;
using MailKit.Net.Imap;
using MailKit.Search;
using System.Linq;
using System.Security;
using MailKit.Security;
using System.Threading;
using OpenPop.Mime;
using MimeKit;

namespace Activities.Email
{
    /// <summary>
    /// Execute branches on the option ID. Options 0 and 1 log in with a password and options 2 and
    /// 3 with OAuth2. Options 0 and 2 move MessagesSummary, while 1, 3 and null move
    /// ListOfMessagesSummary.
    /// </summary>
    [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_ScreenName), typeof(Resources))]
    [LocalizableRepresentation(nameof(Resources.MoveIMapMailMessages_Representation), typeof(Resources))]
    [LocalizablePath(nameof(Resources.MoveIMapMailMessages_Path), typeof(Resources))]
    [Image(typeof(MoveIMapMailMessages), "Activities.Email.Icons.move_imap_mail_messages.svg")]
    [LocalizableOptionList(typeof(Resources), nameof(Resources.MoveIMapMailMessages_Option0), nameof(Resources.MoveIMapMailMessages_Option1),
    nameof(Resources.MoveIMapMailMessages_Option2), nameof(Resources.MoveIMapMailMessages_Option3))]
    [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_Description), typeof(Resources))]
    [PathIndex(70,40)]
    public class MoveIMapMailMessages : VALVINOR.Core.Activity    
    {
        #region Properties

        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_Port_ScreenName), typeof(Resources))]  
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_Port_Description), typeof(Resources))]
        public int Port { get; set; }

        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_Server_ScreenName), typeof(Resources))]  
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_Server_Description), typeof(Resources))]
        [IsRequired(true)]
        public string Server { get; set; }

        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_Email_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_Email_Description), typeof(Resources))]
        [IsRequired(true)]
        public string Email { get; set; }
        
        /// <summary>
        /// Used when non-empty; otherwise SecurePassword is converted and used instead. Either one
        /// is read only outside options 2 and 3.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_Password_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_Password_Description), typeof(Resources))]
        [Options(0,1)]
        public string Password { get; set; }

        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_SecurePassword_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_SecurePassword_Description), typeof(Resources))]
        [Options(0, 1)]
        public SecureString SecurePassword { get; set; }

        /// <summary>
        /// Read only in options 2 and 3, where it goes to the OAuth2 helper together with TenantID
        /// and Email.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.GetIMapMailMessages_ClientID_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.GetIMapMailMessages_ClientID_Description), typeof(Resources))]
        [Options(2, 3)]
        [IsRequired(true)]
        public string ClientID { get; set; }

        [LocalizableScreenName(nameof(Resources.GetIMapMailMessages_TenantID_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.GetIMapMailMessages_TenantID_Description), typeof(Resources))]
        [Options(2, 3)]
        [IsRequired(true)]
        public string TenantID { get; set; }

        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_FromFolderName_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_FromFolderName_Description), typeof(Resources))]
        [IsRequired(true)]
        public string FromFolderName { get; set; }

        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_ToFolderName_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_ToFolderName_Description), typeof(Resources))]
        [IsRequired(true)]
        public string ToFolderName { get; set; }

        /// <summary>
        /// Only its Date and MessageId are used, to find the matching message on the server.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_MessagesSummary_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_MessagesSummary_Description), typeof(Resources))]
        [Options(0, 2)]
        [IsRequired(true)]
        public MimeMessage MessagesSummary { get; set; }

        /// <summary>
        /// Messages are moved one by one in list order. A message that cannot be found throws and
        /// stops the loop, and the messages before it stay moved.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_ListOfMessagesSummary_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_ListOfMessagesSummary_Description), typeof(Resources))]
        [Options(1, 3)]
        [IsRequired(true)]
        public List<MimeMessage> ListOfMessagesSummary { get; set; }

        /// <summary>
        /// Given in seconds, and zero or less means no limit. The limit covers the whole run,
        /// including connecting, login and every move.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.IMapMailMessages_TimeOut_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.IMapMailMessages_TimeOut_Description), typeof(Resources))]
        public int TimeOut { get; set; }

        [LocalizableScreenName(nameof(Resources.MoveIMapMailMessages_Ssl_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MoveIMapMailMessages_Ssl_Description), typeof(Resources))]
        public bool Ssl { get; set; } = true;

        #endregion
        
        #region Methods 

        public override void Execute(int? optionID)
        {
            // With TimeOut = 30, setupCts cancels after 30 seconds. The linked source also cancels
            // when the activity's own CancellationToken does, so either one aborts whichever IMAP
            // call is running.
            using (var setupCts = new CancellationTokenSource(TimeOut > 0 ? TimeSpan.FromSeconds(TimeOut) : System.Threading.Timeout.InfiniteTimeSpan))
            using (var compositeCts = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, setupCts.Token))
            {
                var token = compositeCts.Token;
                
                // The client is disposed when Execute leaves, whether the moves succeed or throw.
                using var client = new ImapClient();

                if(optionID == 2 || optionID == 3)
                {
                    // The OAuth2 credential is obtained before connecting, so a failure there
                    // happens before any connection is opened.
                    var oauth2 = OAuth2ConnetionHelper.OAuth2ConnectionHelper.GetOAuth2(ClientID, TenantID, Email);
                    client.Connect(Server, Port, Ssl, token);
                    client.Authenticate(oauth2, token);
                }
                else
                {
                    client.Connect(Server, Port, Ssl, token);
                    // A non-empty Password wins over SecurePassword.
                    string password = String.IsNullOrEmpty(Password) ? SecureStringToString(SecurePassword) : Password;
                    client.Authenticate(Email, password, token);
                }
                // Both folders are looked up by name. Only the source is opened, in read-write
                // mode, because moving removes messages from it.
                var folderFrom = client.GetFolder(FromFolderName, token);
                var folderTo = client.GetFolder(ToFolderName, token);
                folderFrom.Open(FolderAccess.ReadWrite, token);

                // A null optionID reaches the default branch, so like options 1 and 3 it moves the
                // list; it also took the password branch above.
                switch (optionID)
                {
                    case 0:
                    case 2:
                        MoveMessage(folderFrom, folderTo, MessagesSummary, token);
                        break;
                    default:
                        foreach (var summary in ListOfMessagesSummary)
                        {
                            MoveMessage(folderFrom, folderTo, summary, token);
                        }
                        break;
                }                
            }
        }
        /// <summary>
        /// Locates the given message in the already opened source folder and moves it by its UID.
        /// </summary>
        private void MoveMessage(IMailFolder folderFrom, IMailFolder folderTo, MimeMessage message, CancellationToken token)
        {
            MessageSummaryItems messageSummaryItems = MessageSummaryItems.InternalDate | MessageSummaryItems.UniqueId;
            DateTimeOffset dateBefore = message.Date.AddHours(-1);
            DateTimeOffset dateAfter = message.Date.AddHours(1);
            // Fetch(0, -1, ...) requests summaries for every message in the folder. The Where
            // filter is exclusive at both ends: for a message dated 10:00, a summary at 09:30
            // qualifies but one at exactly 11:00 does not. The filter runs only when ToList is
            // called below.
            var candidateUids = folderFrom.Fetch(0, -1, messageSummaryItems, token)
                .Where(x => x.Date > dateBefore && x.Date < dateAfter)
                .Select(x => x.UniqueId);


            // MimeMessage.MessageId holds the ID without angle brackets, while the raw header
            // keeps them. The brackets are added back so the exact string comparison below can
            // match.
            string messageID = "<" + message.MessageId + ">";
            messageSummaryItems = MessageSummaryItems.Headers | MessageSummaryItems.UniqueId;
            // Only headers of the date candidates are fetched, which keeps this request small. If
            // several candidates share the Message-Id, the first one returned is moved.
            var messageToMove = folderFrom
                .Fetch(candidateUids.ToList(), messageSummaryItems, token)
                .FirstOrDefault(x => 
                    x.Headers[HeaderId.MessageId] == messageID
                );

            // An exception is thrown when no candidate in the window matches. A message whose date
            // on the server differs by an hour or more is therefore never found.
            if(messageToMove == null)
            {
                throw new ArgumentNullException($"Message {messageToMove} was null");
            }

            // Uses the UID from the header fetch, taken while the source folder is still open.
            folderFrom.MoveTo(messageToMove.UniqueId, folderTo, token);
        }
        #endregion
    }
}
