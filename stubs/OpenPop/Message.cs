// Stand-in for OpenPop.NET's OpenPop.Mime.Message (the package is not served): a received message
// held as a MimeKit MimeMessage, with OpenPop's conversion to System.Net.Mail.MailMessage.
using System.IO;
using System.Linq;
using System.Net.Mail;
using MimeKit;

namespace OpenPop.Mime
{
    public class Message
    {
        private readonly MimeMessage _message;

        internal Message(MimeMessage message)
        {
            _message = message;
        }

        /// <summary>
        /// Addresses, subject, the Message-ID and Date headers, the body (plain text first, else HTML) and every attachment,
        /// whose content is copied into memory.
        /// </summary>
        public MailMessage ToMailMessage()
        {
            var mail = new MailMessage();
            var from = _message.From.Mailboxes.FirstOrDefault();
            if (from != null)
                mail.From = new MailAddress(from.Address, from.Name);
            foreach (var a in _message.To.Mailboxes) mail.To.Add(new MailAddress(a.Address, a.Name));
            foreach (var a in _message.Cc.Mailboxes) mail.CC.Add(new MailAddress(a.Address, a.Name));
            foreach (var a in _message.Bcc.Mailboxes) mail.Bcc.Add(new MailAddress(a.Address, a.Name));
            foreach (var a in _message.ReplyTo.Mailboxes) mail.ReplyToList.Add(new MailAddress(a.Address, a.Name));
            mail.Subject = _message.Subject ?? "";
            foreach (var id in new[] { HeaderId.MessageId, HeaderId.Date })
                if (_message.Headers.Contains(id))
                    mail.Headers.Add(id.ToHeaderName(), _message.Headers[id]);

            if (_message.TextBody != null)
            {
                mail.Body = _message.TextBody;
            }
            else if (_message.HtmlBody != null)
            {
                mail.Body = _message.HtmlBody;
                mail.IsBodyHtml = true;
            }

            foreach (var entity in _message.Attachments)
            {
                var content = new MemoryStream();
                string name;
                if (entity is MessagePart rfc822)
                {
                    rfc822.Message.WriteTo(content);
                    name = entity.ContentDisposition?.FileName ?? "message.eml";
                }
                else
                {
                    var part = (MimePart)entity;
                    part.Content.DecodeTo(content);
                    name = part.FileName ?? "attachment";
                }
                content.Position = 0;
                mail.Attachments.Add(new Attachment(content, name, entity.ContentType.MimeType));
            }
            return mail;
        }
    }
}
