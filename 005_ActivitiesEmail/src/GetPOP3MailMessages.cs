/*
 * Downloads the most recent messages from a POP3 mailbox with OpenPop and returns them as
 * System.Net.Mail MailMessage objects in Result. Execute connects, signs in with Password or, when
 * that is empty, with SecurePassword. It then walks message numbers downward from the highest,
 * fetching at most Top messages. When Delete is set, each message is deleted right after it is
 * fetched.
 */
using System;
using VALVINOR.Core.Attributes;
using System.Net.Mail;
using OpenPop.Pop3;
using System.Collections.Generic;
using System.Security;

namespace Activities.Email
{
    [LocalizableScreenName(nameof(Properties.Resources.GetPOP3MailMessages_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetPOP3MailMessages_Description), typeof(Properties.Resources))]
    [LocalizableRepresentation(nameof(Properties.Resources.GetPOP3MailMessages_Representation), typeof(Properties.Resources))]
    [LocalizablePath(nameof(Properties.Resources.GetPOP3MailMessages_Path), typeof(Properties.Resources))]
    [Image(typeof(GetPOP3MailMessages), "Activities.Email.Icons.get_pop3_mail_messages.svg")]
    [PathIndex(70, 20)]
    public class GetPOP3MailMessages : VALVINOR.Core.Activity
    {
        [LocalizableScreenName(nameof(Properties.Resources.Emails_Port), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.Emails_Port_Description), typeof(Properties.Resources))]
        [IsRequired(true)]
        public int Port { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.Emails_Server), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.Emails_Server_Description), typeof(Properties.Resources))]
        [IsRequired(true)]
        public string Server { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.Emails_Email), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.Emails_Email_Description), typeof(Properties.Resources))]
        [IsRequired(true)]
        public string Email { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.Emails_Password), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.Emails_Password_Description), typeof(Properties.Resources))]
        public string Password { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.Emails_SecurePassword), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.Emails_SecurePassword_Description), typeof(Properties.Resources))]
        public SecureString SecurePassword { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.Emails_TimeoutMS), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetPOP3MailMessages_TimeoutMS_Description), typeof(Properties.Resources))]
        public int TimeoutMS { get; set; } = 30000; //30 seconds

        [LocalizableScreenName(nameof(Properties.Resources.Emails_Ssl), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.Emails_Ssl_Description), typeof(Properties.Resources))]
        public bool Ssl { get; set; } = true;

        [LocalizableScreenName(nameof(Properties.Resources.GetPOP3MailMessages_Delete), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetPOP3MailMessages_Delete_Description), typeof(Properties.Resources))]
        public bool Delete { get; set; }

        /// <summary>
        /// The number of messages to fetch, counted from the highest message number. Top 0 fetches
        /// nothing, and a negative Top makes the List constructor below throw.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetPOP3MailMessages_Top), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetPOP3MailMessages_Top_Description), typeof(Properties.Resources))]
        public int Top { get; set; } = 10;

        [LocalizableScreenName(nameof(Properties.Resources.GetPOP3MailMessages_Result), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetPOP3MailMessages_Result_Description), typeof(Properties.Resources))]
        [IsOut(true)]
        public List<MailMessage> Result { get; set; }

        public override void Execute(int? optionID)
        {
            using (Pop3Client client = new Pop3Client())
            {
                // TimeoutMS is passed as the receive and send timeout.
                client.Connect(Server, Port, Ssl, TimeoutMS, TimeoutMS, null);
                var password = string.IsNullOrEmpty(Password) ? base.SecureStringToString(SecurePassword) : Password;
                // AuthenticationMethod.Auto leaves the choice of login method to OpenPop.
                client.Authenticate(Email, password, AuthenticationMethod.Auto);

                var messageCount = client.GetMessageCount();
                // Top is only the starting capacity; the list holds fewer items when the mailbox
                // has fewer messages.
                Result = new List<MailMessage>(Top);
                // POP3 numbers messages from 1, and the highest number is usually the newest. With
                // 25 messages and Top 10, i runs from 25 down to 16, giving 10 messages newest
                // first. With 3 messages, Math.Max keeps the bound at 0 and i runs from 3 down to
                // 1.
                for (int i = messageCount; i > Math.Max(0, messageCount - Top); i--)
                {
                    // ToMailMessage converts OpenPop's parsed message into a MailMessage so that
                    // other activities can consume it.
                    Result.Add(client.GetMessage(i).ToMailMessage());
                    if (Delete)
                    {
                        // Under POP3 a deleted message keeps its number for the rest of the
                        // session, so the next lower i still points to the intended message.
                        client.DeleteMessage(i);
                    }
                }
            }
        }
    }
}
