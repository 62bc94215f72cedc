/*
 * Sends one email through an SMTP server using System.Net.Mail. Execute configures an SmtpClient
 * from the properties and picks either the running account's default credentials or an explicit
 * login with Email. It then builds a MailMessage with recipients, optional subject and body, and
 * file attachments, and sends it. When IgnoreCertCheck is set, it temporarily adds a process-wide
 * certificate callback that accepts every certificate. The saved callback is put back after the
 * send, whether the send succeeds or throws.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using VALVINOR.Core.Attributes;
using System.Collections.Generic;
using Activities.Email.Properties;
using System.Security;

namespace Activities.Email
{
    [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_ScreenName), typeof(Resources))]
    [LocalizableRepresentation(nameof(Resources.SendSMTPMailMessage_Representation), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_Description), typeof(Resources))]
    [LocalizablePath(nameof(Resources.SendSMTPMailMessage_Path), typeof(Resources))]
    [Image(typeof(SendSMTPMailMessage), "Activities.Email.Icons.send_smtp_mail_message.svg")]
    [PathIndex(70, 50)]
    public class SendSMTPMailMessage : VALVINOR.Core.Activity
    {
        #region Properties

        /// <summary>
        /// Left unset on the message when null; IsBodyHtml decides how it is interpreted.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_Body), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_Body_Description), typeof(Resources))]
        public string Body { get; set; }

        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_Subject), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_Subject_Description), typeof(Resources))]
        public string Subject { get; set; }

        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_IsBodyHtml), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_IsBodyHtml_Description), typeof(Resources))]
        public bool IsBodyHtml { get; set; }

        /// <summary>
        /// Passed unchanged to SmtpClient.Port, with Ssl deciding EnableSsl.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.Emails_Port), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Emails_Port_Description), typeof(Resources))]
        [IsRequired(true)]
        public int Port { get; set; }

        [LocalizableScreenName(nameof(Resources.Emails_Server), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Emails_Server_Description), typeof(Resources))]
        [IsRequired(true)]
        public string Server { get; set; }

        [LocalizableScreenName(nameof(Resources.Emails_Email), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Emails_Email_Description), typeof(Resources))]
        [IsRequired(true)]
        public string Email { get; set; }

        /// <summary>
        /// A non-empty value takes precedence over SecurePassword. If both are empty, the client
        /// uses default credentials and Email is used only as the sender address.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.Emails_Password), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Emails_Password_Description), typeof(Resources))]
        public string Password { get; set; }

        [LocalizableScreenName(nameof(Resources.Emails_SecurePassword), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Emails_SecurePassword_Description), typeof(Resources))]
        public SecureString SecurePassword { get; set; }

        [LocalizableScreenName(nameof(Resources.Emails_Ssl), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Emails_Ssl_Description), typeof(Resources))]
        public bool Ssl { get; set; } = true;

        /// <summary>
        /// Passed to MailAddressCollection.Add, which accepts a comma-separated list, so one string
        /// can hold several addresses. Cc and To are handled the same way, and an empty value adds
        /// nobody.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_Bcc), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_Bcc_Description), typeof(Resources))]
        public string Bcc { get; set; }

        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_Сс), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_Сс_Description), typeof(Resources))]
        public string Cc { get; set; }

        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_To), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_To_Description), typeof(Resources))]
        [IsRequired(true)]
        public string To { get; set; }

        /// <summary>
        /// Holds file paths. Blank entries are skipped, and a path that does not exist aborts with
        /// an ArgumentException before anything is sent.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_Attachments), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_Attachments_Description), typeof(Resources))]
        public List<string> Attachments { get; set; }

        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_DeliveryReportRequested_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_DeliveryReportRequested_Description), typeof(Resources))]
        public bool DeliveryReportRequested { get; set; }

        /// <summary>
        /// When true, server certificate errors are accepted, but only for the duration of this
        /// send.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.SendSMTPMailMessage_IgnoreCertCheck_Name), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.SendSMTPMailMessage_IgnoreCertCheck_Description), typeof(Resources))]
        public bool IgnoreCertCheck { get; set; }

        /// <summary>
        /// Given in milliseconds and handed to SmtpClient.Timeout; the default 30000 gives the
        /// synchronous Send 30 seconds.
        /// </summary>
        [LocalizableScreenName(nameof(Resources.Emails_TimeoutMS), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.Emails_TimeoutMS_Description), typeof(Resources))]
        public int TimeoutMS { get; set; } = 30000;

        #endregion
        #region Methods

        public override void Execute(int? optionID)
        {
            // ServicePointManager's callback is static and applies to every connection in the
            // process. The current value is therefore saved here to be restored after sending.
            var origCallback = ServicePointManager.ServerCertificateValidationCallback;
            SmtpClient smtpClient = new SmtpClient
            {
                Port = Port,
                Host = Server,
                EnableSsl = Ssl,
                Timeout = TimeoutMS
            };
            using (smtpClient)
            {
                // Default credentials are used only when both sources are empty: Password null or
                // empty, and SecurePassword null or of zero length.
                if (String.IsNullOrEmpty(Password) && (SecurePassword == null || SecurePassword.Length == 0))
                    smtpClient.UseDefaultCredentials = true;
                else
                {
                    // The secure password is converted only when Password is empty, so a filled
                    // Password always wins.
                    string securedPassword = String.IsNullOrEmpty(Password) ? SecureStringToString(SecurePassword) : Password;
                    smtpClient.Credentials = new NetworkCredential(Email, securedPassword);
                }
                MailMessage mailMessage = new MailMessage();
                using (mailMessage)
                {
                    // Email serves both as login name and sender address. A malformed value throws
                    // here, before the recipients are even parsed.
                    mailMessage.From = new MailAddress(Email);
                    try
                    {
                        // A malformed To value throws before any attachment file is opened.
                        mailMessage.To.Add(To);
                        if (Subject != null)
                        {
                            mailMessage.Subject = Subject;
                        }
                        if (Body != null)
                        {
                            mailMessage.Body = Body;
                        }
                        mailMessage.IsBodyHtml = IsBodyHtml;
                        if (!String.IsNullOrEmpty(Bcc))
                        {
                            mailMessage.Bcc.Add(Bcc);
                        }

                        if (!String.IsNullOrEmpty(Cc))
                        {
                            mailMessage.CC.Add(Cc);
                        }
                        if (Attachments != null && Attachments.Count > 0)
                        {
                            for (int i = 0; i < Attachments.Count; i++)
                            {
                                // Whitespace-only entries such as "  " are ignored. The untrimmed
                                // path is still the one checked and attached.
                                if (!String.IsNullOrEmpty(Attachments[i].Trim()))
                                {
                                    string filename = Attachments[i];
                                    if (File.Exists(filename))
                                    {
                                        // ContentId is the escaped file name: C:\docs\my
                                        // report.pdf gives my%20report.pdf.
                                        var attachment = new Attachment(filename)
                                        {
                                            ContentId = Uri.EscapeUriString(Path.GetFileName(filename))
                                        };
                                        mailMessage.Attachments.Add(attachment);
                                    }
                                    else
                                    {
                                        // A missing file stops the whole send. The message
                                        // includes the failing path, and the parameter name is the
                                        // localized Attachments label.
                                        throw new ArgumentException(
                                            string.Format(Resources.SendSMTPMailMessage_Attachments_ArgumentException, Attachments[i]),
                                            Resources.SendSMTPMailMessage_Attachments);
                                    }
                                }
                            }
                        }
                        // The callback is added only after all attachments are validated, so an
                        // exception above leaves the global callback untouched.
                        if (IgnoreCertCheck)
                            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => true;

                        if (DeliveryReportRequested)
                        {
                            // Requests a delivery status notification from the server on
                            // successful delivery only.
                            mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
                        }

                        try
                        {

                            smtpClient.Send(mailMessage);
                        }
                        finally
                        {
                            // Restores the saved callback even when Send throws, so the accept-all
                            // handler does not outlive this send and affect other connections.
                            ServicePointManager.ServerCertificateValidationCallback = origCallback;
                        }
                    }
                    finally
                    {
                        if (mailMessage is IDisposable mmd)
                        {
                            mmd.Dispose();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
