/*
 * Reads messages from one IMAP folder with MailKit and returns them as full MimeMessage objects in
 * Messages. Execute connects and signs in, either with an OAuth2 token (option 1) or with a
 * password (any other option). It then opens the folder in read-write mode and asks
 * ReceiveMesssages for the matching message summaries. Next it sets or clears the Seen flag on
 * those summaries if asked, and downloads each message by UID. All network calls share one token
 * that cancels on the activity's own cancellation or after TimeOut seconds, whichever comes first.
 */
using System;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using System.Net.Mail;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using MimeKit;
using System.Security;
using Activities.Email.OAuth2ConnetionHelper;

namespace Activities.Email
{
    [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_ScreenName), typeof(Properties.Resources))]
    [LocalizableRepresentation(nameof(Properties.Resources.GetIMapMailMessages_Representation), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_Description), typeof(Properties.Resources))]
    [LocalizablePath(nameof(Properties.Resources.GetIMapMailMessages_Path), typeof(Properties.Resources))]

    [LocalizableOptionList(typeof(Properties.Resources), nameof(Properties.Resources.GetIMapMailMessages_Option0), nameof(Properties.Resources.GetIMapMailMessages_Option1))]
    [LocalizableOptionsDescriptions(typeof(Properties.Resources), nameof(Properties.Resources.GetIMapMailMessages_Option0_Description), nameof(Properties.Resources.GetIMapMailMessages_Option1_Description))]

    [ImageAttribute(typeof(GetIMapMailMessages), "Activities.Email.Icons.get_imap_mail_messages.svg")]
    [PathIndex(70, 10)]
    public class GetIMapMailMessages : VALVINOR.Core.Activity
    {
        /// <summary>
        /// Passed to Connect unchanged.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_Port_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_Port_Description), typeof(Properties.Resources))]
        public int Port { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_Server_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_Server_Description), typeof(Properties.Resources))]
        [IsRequired(true)]
        public string Server { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_Email_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_Email_Description), typeof(Properties.Resources))]
        [IsRequired(true)]
        public string Email { get; set; }

        /// <summary>
        /// Password wins when it is non-empty; otherwise SecurePassword is converted and used.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_Password_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_Password_Description), typeof(Properties.Resources))]
        [Options(0)]
        public string Password { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_SecurePassword_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_SecurePassword_Description), typeof(Properties.Resources))]
        [Options(0)]
        public SecureString SecurePassword { get; set; }

        /// <summary>
        /// ClientID, TenantID and Email are handed to OAuth2ConnectionHelper.GetOAuth2 to get the
        /// credentials for option 1.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_ClientID_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_ClientID_Description), typeof(Properties.Resources))]
        [Options(1)]
        [IsRequired(true)]
        public string ClientID { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_TenantID_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_TenantID_Description), typeof(Properties.Resources))]
        [Options(1)]
        [IsRequired(true)]
        public string TenantID { get; set; }

        /// <summary>
        /// When null the Inbox is used. Any other value, the empty string included, is looked up
        /// with GetFolder.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_FolderName_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_FolderName_Description), typeof(Properties.Resources))]
        public string FolderName { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_OnlyUnReadMessages_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_OnlyUnReadMessages_Description), typeof(Properties.Resources))]
        [IsRequired(true)]
        public bool OnlyUnReadMessages { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_MarkAsRead_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_MarkAsRead_Description), typeof(Properties.Resources))]
        public bool MarkAsRead { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_MarkAsUnRead_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_MarkAsUnRead_Description), typeof(Properties.Resources))]
        public bool MarkAsUnRead { get; set; }

        /// <summary>
        /// SinceDate and ToDate are parsed with DateTime.Parse under the current culture. A string
        /// that cannot be parsed throws before any message is fetched, but after the connection is
        /// made.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_SinceDate_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_SinceDate_Description), typeof(Properties.Resources))]
        public string SinceDate { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_ToDate_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_ToDate_Description), typeof(Properties.Resources))]
        public string ToDate { get; set; }

        /// <summary>
        /// Only values above zero cap the result; the default -1 and also 0 mean no cap.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_MaxItems_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_MaxItems_Description), typeof(Properties.Resources))]
        public int MaxItems { get; set; } = -1;

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_Messages_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_Messages_Description), typeof(Properties.Resources))]
        [IsRequired(true)]
        [IsOut(true)]
        public List<MimeMessage> Messages { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetIMapMailMessages_Ssl_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetIMapMailMessages_Ssl_Description), typeof(Properties.Resources))]
        public bool Ssl { get; set; } = true;

        /// <summary>
        /// In seconds; 0 or a negative value means no time limit.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.IMapMailMessages_TimeOut_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.IMapMailMessages_TimeOut_Description), typeof(Properties.Resources))]
        public int TimeOut { get; set; } = 0;

        public override void Execute(int? optionID)
        {
            // Checked before connecting, so asking to mark messages both read and unread fails
            // fast without any network traffic.
            if (MarkAsUnRead && MarkAsRead)
                throw new ArgumentException(Activities.Email.Properties.Resources.GetIMapMailMessages_Error_asReadOrUnRead);
            // The timeout source starts counting now, so TimeOut covers connecting, searching,
            // flagging and downloading together, not each call separately.
            using (var tcancellation = new CancellationTokenSource(TimeOut > 0 ? TimeSpan.FromSeconds(TimeOut) : Timeout.InfiniteTimeSpan))
            using (var cancellation = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, tcancellation.Token))
            {
                var mergedToken = cancellation.Token;
                using (var client = new ImapClient())
                {
                    // Only option 1 uses OAuth2; null or any other value takes the password path.
                    if (optionID.HasValue && optionID == 1)
                    {
                        var oauth2 = OAuth2ConnectionHelper.GetOAuth2(ClientID, TenantID, Email);
                        client.Connect(Server, Port, Ssl, cancellationToken: mergedToken);
                        client.Authenticate(oauth2, mergedToken);
                    }
                    else
                    {
                        client.Connect(Server, Port, Ssl, cancellationToken: mergedToken);
                        // If Password is empty and SecurePassword is null, the result depends on
                        // the base class's SecureStringToString.
                        var password = string.IsNullOrEmpty(Password) ? base.SecureStringToString(SecurePassword) : Password;
                        client.Authenticate(Email, password, cancellationToken: mergedToken);
                    }

                    var folder = FolderName != null ? client.GetFolder(FolderName, mergedToken) : client.Inbox;
                    // Read-write access is needed so that AddFlags and RemoveFlags can change the
                    // Seen flag.
                    folder.Open(FolderAccess.ReadWrite, mergedToken);
                    var summaries = ReceiveMesssages(folder, mergedToken);
                    if (MarkAsRead)
                    {
                        // Flags are changed one message at a time by UID, and before the messages
                        // are downloaded. A cancellation partway through can therefore leave some
                        // messages flagged and Messages unset. Passing true makes the change
                        // silent, so the server does not send back the updated flags.
                        summaries.ForEach(m => folder.AddFlags(m.UniqueId, MessageFlags.Seen, true, mergedToken));
                    }
                    if (MarkAsUnRead)
                    {
                        summaries.ForEach(m => folder.RemoveFlags(m.UniqueId, MessageFlags.Seen, true, mergedToken));
                    }
                    // Each message costs its own GetMessage round trip, in the same order as the
                    // summaries.
                    Messages = summaries.Select(c => folder.GetMessage(c.UniqueId, mergedToken)).ToList();
                    folder.Close();
                }
            }
        }

        /// <summary>
        /// Returns the summaries of the messages to download, in the folder's fetch order. It
        /// applies the unread filter on the server, then the date range and MaxItems limit in
        /// memory. For example, with 12 unread messages in range and MaxItems 5, the first 5
        /// fetched are kept.
        /// </summary>
        private List<IMessageSummary> ReceiveMesssages(IMailFolder folder, CancellationToken token)
        {
            // UIDs alone are enough unless a date filter runs, so extra summary data is only
            // requested when SinceDate or ToDate is set.
            var items = MessageSummaryItems.UniqueId;
            if (SinceDate != null || ToDate != null)
            {
                items = MessageSummaryItems.UniqueId | MessageSummaryItems.InternalDate;
            }
            // Missing bounds default to the Unix epoch and the current local time, so setting only
            // one of the two still gives a closed range.
            DateTime startDate = SinceDate == null ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) : DateTime.Parse(SinceDate);
            DateTime lastDate = ToDate == null ? DateTime.Now : DateTime.Parse(ToDate);


            SearchQuery query = null;
            if (OnlyUnReadMessages)
            {
                query = SearchQuery.NotSeen;
            }

            IList<IMessageSummary> summaries;
            if (query == null)
            {
                // Index 0 to -1 fetches summaries for every message in the folder.
                summaries = folder.Fetch(0, -1, items, token);
            }
            else
            {
                // The unread search runs on the server and yields UIDs, which are then fetched
                // with the same summary items.
                var uids = folder.Search(query, token);
                summaries = folder.Fetch(uids, items, token);
            }

            if (SinceDate != null || ToDate != null)
            {
                // Both ends are inclusive. The comparison uses each summary's Date, so the date
                // data must have been requested above.
                summaries = summaries.Where(m => m.Date >= startDate && m.Date <= lastDate).ToList();
            }

            if (MaxItems > 0)
            {
                summaries = summaries.Take(MaxItems).ToList();
            }
            return summaries.ToList();
        }
    }
}
