/*
 * Saves every attachment of one email into a folder on disk and reports how many were written and
 * where. Execute takes one of two branches by option: option 0 reads a MimeKit MimeMessage, and
 * any other value, null included, reads a System.Net.Mail MailMessage. Both branches follow the
 * same steps. They clean the attachment's name with RenameFileName, fall back to a GUID name when
 * the result is empty, and prefix a GUID when the file already exists. Only after writing a file
 * does a branch add its path to Paths and increase Count.
 */
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text;

namespace Activities.Email
{
    [LocalizableScreenName(nameof(Properties.Resources.GetAttachments_ScreenName), typeof(Properties.Resources))]
    [LocalizableRepresentation(nameof(Properties.Resources.GetAttachments_Representation), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetAttachments_Description), typeof(Properties.Resources))]
    [LocalizablePath(nameof(Properties.Resources.GetAttachments_Path), typeof(Properties.Resources))]
    [ImageAttribute(typeof(GetAttachments), "Activities.Email.Icons.get_attachments.svg")]
    [LocalizableOptionList(typeof(Properties.Resources), nameof(Properties.Resources.GetAttachments_Option0), nameof(Properties.Resources.GetAttachments_Option1))]
    [LocalizableOptionsDescriptions(typeof(Properties.Resources), nameof(Properties.Resources.GetAttachments_Option0_Description), nameof(Properties.Resources.GetAttachments_Option1_Description))]
    [PathIndex(70, 30)]
    public class GetAttachments : VALVINOR.Core.Activity
    {
        /// <summary>
        /// Used only when option 0 is chosen.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetAttachments_MimeMessage_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetAttachments_MimeMessage_Description), typeof(Properties.Resources))]
        [Options(0)]
        [IsRequired(true)]
        public MimeMessage MimeMessage { get; set; }

        /// <summary>
        /// Used for every option other than 0.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetAttachments_MailMessage_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetAttachments_MailMessage_Description), typeof(Properties.Resources))]
        [Options(1)]
        [IsRequired(true)]
        public MailMessage MailMessage { get; set; }

        /// <summary>
        /// The directory is created when missing; an existing directory is reused as-is.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetAttachments_Folder_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetAttachments_Folder_Description), typeof(Properties.Resources))]
        [IsFilePathChooser(FileType.Directory, true)]
        [IsRequired(true)]
        public string Folder { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.GetAttachments_Count_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetAttachments_Count_Description), typeof(Properties.Resources))]
        [IsOut(true)]
        public int Count { get; set; }

        /// <summary>
        /// Paths is rebuilt on every run and lists the written files in attachment order, so Count
        /// always equals Paths.Count after a successful run.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.GetAttachments_Paths_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.GetAttachments_Paths_Description), typeof(Properties.Resources))]
        [IsOut(true)]
        public List<string> Paths { get; set; }

        public override void Execute(int? optionID)
        {
            Paths = new List<string>();
            Directory.CreateDirectory(Folder);
            Count = 0;
            // MimeMessage
            if (optionID == 0)
            {
                foreach (var item in MimeMessage.Attachments)
                {
                    // An attached email (message/rfc822) is saved as a whole .eml file rather than
                    // decoded as content.
                    if (item is MessagePart)
                    {
                        var fileName = item.ContentDisposition?.FileName;
                        var rfcMessage = (MessagePart)item;
                        // The GUID fallback gets an .eml extension only in this branch; the other
                        // branches use a bare GUID.
                        if (string.IsNullOrEmpty(fileName))
                        {
                            fileName = Guid.NewGuid().ToString() + ".eml";
                        }
                        fileName = RenameFileName(fileName);
                        var path = Path.Combine(Folder, fileName);
                        // On a name clash the GUID is glued straight onto the front with no
                        // separator, for example "ab.txt" becomes "<guid>ab.txt".
                        if (File.Exists(path))
                        {
                            var newFileName = Guid.NewGuid().ToString();
                            path = Path.Combine(Folder, newFileName + fileName);
                        }
                        using (var fx = File.Create(path))
                        {
                            // WriteTo serialises the nested message with its headers, producing a
                            // standalone email file.
                            rfcMessage.Message.WriteTo(fx);
                        }

                        Paths.Add(path);
                    }
                    else
                    {
                        var part = (MimePart)item;
                        var fileName = part.FileName;
                        // Cleaning happens before the empty check here. A null FileName becomes an
                        // empty string, because StringBuilder treats null as empty, and is then
                        // replaced by a GUID.
                        fileName = RenameFileName(fileName);
                        if (string.IsNullOrEmpty(fileName))
                        {
                            fileName = Guid.NewGuid().ToString();
                        }
                        var path = Path.Combine(Folder, fileName);
                        if (File.Exists(path))
                        {
                            var newFileName = Guid.NewGuid().ToString();
                            path = Path.Combine(Folder, newFileName + fileName);
                        }
                        using (var stream = File.Create(path))
                        part.Content.DecodeTo(stream);

                        Paths.Add(path);
                    }
                    Count++;
                }
            }
            // MailMessage
            else
            {
                foreach (var item in MailMessage.Attachments)
                {
                    // The whole attachment is buffered in memory, sized by the stream's Length, so
                    // the stream must support Length and seeking.
                    byte[] bytes = new byte[item.ContentStream.Length];
                    // Rewinding matters because the stream may already have been read, for
                    // instance while the message was being sent or inspected.
                    item.ContentStream.Position = 0;
                    int total = 0;
                    // Read may return fewer bytes than asked for, so it loops until the buffer is
                    // full; a zero return ends the loop early and leaves the rest of the buffer as
                    // zeros.
                    while (total < bytes.Length)
                    {
                        int read = item.ContentStream.Read(bytes, total, bytes.Length - total);
                        if (read == 0)
                        {
                            break;
                        }
                        total += read;
                    }
                    var fileName = RenameFileName(item.Name);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = Guid.NewGuid().ToString();
                    }
                    var path = Path.Combine(Folder, fileName);

                    if (File.Exists(path))
                    {
                        var newFileName = Guid.NewGuid().ToString();
                        path = Path.Combine(Folder, newFileName + fileName);
                    }

                    // The existence check above means this normally creates a new file.
                    BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None));
                    writer.Write(bytes);
                    writer.Close();
                    Count++;
                    Paths.Add(path);
                }
            }
        }

        /// <summary>
        /// Removes, rather than replaces, each character the platform forbids in file names; for
        /// example "a/b.txt" becomes "ab.txt". On Windows more characters, such as ':' and '?', are
        /// also removed.
        /// </summary>
        private string RenameFileName(string fileName)
        {
            var stringBuilder = new StringBuilder(fileName);
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                stringBuilder.Replace(c.ToString(), null);
            }

            return stringBuilder.ToString();

        }
    }
}
