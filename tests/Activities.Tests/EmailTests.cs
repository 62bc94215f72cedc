using System.Net.Mail;
using Activities.Email;
using Activities.Tests.Hosts;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Xunit;
using EmailResources = Activities.Email.Properties.Resources;

namespace Activities.Tests;

/// <summary>
/// The Email pack's activities, each run by the engine as a script, against Dovecot (IMAP, POP3)
/// and an SMTP sink on this machine. Each test has its own mailbox.
/// </summary>
public sealed class EmailTests : IClassFixture<MailHost>, IDisposable
{
    private readonly MailHost _mail;
    private readonly string _user = Guid.NewGuid().ToString("N")[..8] + "@test.local";
    private readonly string _local = Directory.CreateTempSubdirectory("maillocal").FullName;

    public EmailTests(MailHost mail) => _mail = mail;

    public void Dispose() => Directory.Delete(_local, true);

    private Step Mail(string activity, int? option, int port) => new Step("Activities.Email." + activity, option)
        .Set("Server", _mail.Server).Set("Port", port).Set("Email", _user).Set("Password", _mail.Password).Set("Ssl", false);

    private Step Imap(string activity, int? option = 0) => Mail(activity, option, _mail.ImapPort);

    private Step Pop3() => Mail(nameof(GetPOP3MailMessages), null, _mail.Pop3Port);

    private static List<string> Subjects(object? messages) => ((List<MimeMessage>)messages!).Select(m => m.Subject).ToList();

    private IMailFolder OpenFolder(ImapClient client, string? name)
    {
        client.Connect(_mail.Server, _mail.ImapPort, false);
        client.Authenticate(_user, _mail.Password);
        var folder = name == null ? client.Inbox : client.GetFolder(name);
        folder.Open(FolderAccess.ReadOnly);
        return folder;
    }

    [Fact]
    public void SendSMTPMailMessage_delivers_to_all_recipients_with_the_attachment()
    {
        var file = Path.Combine(_local, "report.txt");
        File.WriteAllText(file, "attached text");
        var subject = "Report " + _user;

        ScriptRun.Run(Mail(nameof(SendSMTPMailMessage), null, _mail.SmtpPort)
            .Set("To", "to@test.local").Set("Cc", "cc@test.local").Set("Bcc", "bcc@test.local")
            .Set("Subject", subject).Set("Body", "See attached.")
            .Set("Attachments", new List<string> { file }));

        var message = Assert.Single(_mail.Received(), m => m.Subject == subject);
        Assert.Equal(_user, ((MailboxAddress)message.From.Single()).Address);
        Assert.Equal(new[] { "bcc@test.local", "cc@test.local", "to@test.local" }, message.Headers["X-RcptTo"].Split(", ").Order());
        var part = (MimePart)Assert.Single(message.Attachments);
        using var content = new MemoryStream();
        part.Content.DecodeTo(content);
        Assert.Equal("attached text", System.Text.Encoding.UTF8.GetString(content.ToArray()));
    }

    [Fact]
    public void GetIMapMailMessages_gets_unread_mail_and_marks_it_read()
    {
        _mail.Seed(_user, "one");
        _mail.Seed(_user, "two", seen: true);
        _mail.Seed(_user, "three");

        var vars = ScriptRun.Run(
            Imap(nameof(GetIMapMailMessages)).Set("OnlyUnReadMessages", true).Set("MarkAsRead", true).Out("Messages", "unread"),
            Imap(nameof(GetIMapMailMessages)).Set("OnlyUnReadMessages", true).Out("Messages", "left"));

        Assert.Equal(new[] { "one", "three" }, Subjects(vars["unread"]));
        Assert.Empty(Subjects(vars["left"]));
    }

    [Fact]
    public void GetIMapMailMessages_marks_mail_unread()
    {
        _mail.Seed(_user, "seen", seen: true);

        ScriptRun.Run(Imap(nameof(GetIMapMailMessages)).Set("MarkAsUnRead", true));

        using var client = new ImapClient();
        var inbox = OpenFolder(client, null);
        Assert.Single(inbox.Search(MailKit.Search.SearchQuery.NotSeen));
    }

    [Fact]
    public void GetIMapMailMessages_filters_by_received_date_and_count()
    {
        _mail.Seed(_user, "old", received: DateTime.Now.AddDays(-10));
        _mail.Seed(_user, "recent", received: DateTime.Now.AddDays(-3));
        _mail.Seed(_user, "today", folder: "Archive");
        _mail.Seed(_user, "newer", folder: "Archive");
        var since = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd HH:mm:ss");
        var to = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");

        var vars = ScriptRun.Run(
            Imap(nameof(GetIMapMailMessages)).Set("SinceDate", since).Set("ToDate", to).Out("Messages", "range"),
            Imap(nameof(GetIMapMailMessages)).Set("FolderName", "Archive").Set("MaxItems", 1).Out("Messages", "first"));

        Assert.Equal(new[] { "recent" }, Subjects(vars["range"]));
        Assert.Equal(new[] { "today" }, Subjects(vars["first"]));
    }

    [Fact]
    public void GetIMapMailMessages_refuses_mark_read_and_unread_together()
    {
        var ex = Assert.Throws<ArgumentException>(() => ScriptRun.Run(
            Imap(nameof(GetIMapMailMessages)).Set("MarkAsRead", true).Set("MarkAsUnRead", true)));

        Assert.Equal(EmailResources.GetIMapMailMessages_Error_asReadOrUnRead, ex.Message);
    }

    [Fact]
    public void MoveIMapMailMessages_moves_one_message_and_a_list()
    {
        _mail.Seed(_user, "first");
        _mail.Seed(_user, "second");
        _mail.Seed(_user, "third");

        ScriptRun.Run(
            Imap(nameof(GetIMapMailMessages)).Out("Messages", "messages"),
            Imap(nameof(MoveIMapMailMessages), 0).Set("FromFolderName", "INBOX").Set("ToFolderName", "Archive")
                .Expr("MessagesSummary", "messages[1]"),
            Imap(nameof(MoveIMapMailMessages), 1).Set("FromFolderName", "INBOX").Set("ToFolderName", "Archive")
                .Expr("ListOfMessagesSummary", "new List<MimeKit.MimeMessage> { messages[0], messages[2] }"));

        using var client = new ImapClient();
        var archive = OpenFolder(client, "Archive");
        var moved = archive.Fetch(0, -1, MessageSummaryItems.Envelope).Select(s => s.Envelope.Subject).ToList();
        Assert.Equal(new[] { "second", "first", "third" }, moved);
        client.Inbox.Open(FolderAccess.ReadOnly);
        Assert.Equal(0, client.Inbox.Count);
    }

    [Fact]
    public void GetPOP3MailMessages_gets_the_newest_first_and_deletes_them()
    {
        _mail.Seed(_user, "m1");
        _mail.Seed(_user, "m2");
        _mail.Seed(_user, "m3");

        var vars = ScriptRun.Run(
            Pop3().Set("Top", 2).Set("Delete", true).Out("Result", "newest"),
            Pop3().Out("Result", "rest"));

        Assert.Equal(new[] { "m3", "m2" }, ((List<MailMessage>)vars["newest"]!).Select(m => m.Subject));
        Assert.Equal(new[] { "m1" }, ((List<MailMessage>)vars["rest"]!).Select(m => m.Subject));
    }

    [Fact]
    public void GetAttachments_saves_the_files_of_an_IMAP_and_a_POP3_message()
    {
        _mail.Seed(_user, "with file", attachmentName: "data.csv");
        var folder = Path.Combine(_local, "saved");

        var vars = ScriptRun.Run(
            Imap(nameof(GetIMapMailMessages)).Out("Messages", "messages"),
            new Step("Activities.Email." + nameof(GetAttachments), 0).Expr("MimeMessage", "messages[0]")
                .Set("Folder", folder).Out("Count", "count").Out("Paths", "paths"),
            Pop3().Out("Result", "mails"),
            new Step("Activities.Email." + nameof(GetAttachments), 1).Expr("MailMessage", "mails[0]")
                .Set("Folder", folder).Out("Paths", "popPaths"));

        Assert.Equal(1, vars["count"]);
        Assert.Equal(new[] { Path.Combine(folder, "data.csv") }, (List<string>)vars["paths"]!);
        var second = Assert.Single((List<string>)vars["popPaths"]!);
        Assert.EndsWith("data.csv", second);
        Assert.NotEqual(Path.Combine(folder, "data.csv"), second);
        Assert.Equal("content of data.csv", File.ReadAllText(second));
    }
}
