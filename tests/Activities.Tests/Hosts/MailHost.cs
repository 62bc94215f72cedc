using MimeKit;

namespace Activities.Tests.Hosts;

/// <summary>
/// Mail servers on 127.0.0.1: Dovecot (IMAP and POP3, plain login, every user name takes the same
/// password, an Archive folder) and an SMTP sink (python3-aiosmtpd) that stores what it gets in a
/// Maildir.
/// </summary>
public sealed class MailHost : IDisposable
{
    private const int MailUid = 65534;
    private readonly string _dir = Directory.CreateTempSubdirectory("mailhost").FullName;
    private readonly HostProcess _dovecot;
    private readonly HostProcess _smtp;
    private static int _sequence;

    public string Server => "127.0.0.1";
    public string Password => "secret";
    public int ImapPort { get; } = HostProcess.FreePort();
    public int Pop3Port { get; } = HostProcess.FreePort();
    public int SmtpPort { get; } = HostProcess.FreePort();
    private string SinkDir => Path.Combine(_dir, "sink");

    public MailHost()
    {
        File.SetUnixFileMode(_dir, (UnixFileMode)0b111_101_101);
        var home = Directory.CreateDirectory(Path.Combine(_dir, "home")).FullName;
        Chown(home);
        var conf = File.ReadAllText(HostProcess.HostFile("dovecot.conf"))
            .Replace("@DIR@", _dir).Replace("@PASSWORD@", Password)
            .Replace("@IMAP@", ImapPort.ToString()).Replace("@POP3@", Pop3Port.ToString());
        var confPath = Path.Combine(_dir, "dovecot.conf");
        File.WriteAllText(confPath, conf);
        _dovecot = new HostProcess(Environment.GetEnvironmentVariable("TEST_DOVECOT") ?? "/usr/sbin/dovecot", "-F", "-c", confPath);
        _smtp = new HostProcess(HostProcess.Python, "-m", "aiosmtpd", "-n", "-l", "127.0.0.1:" + SmtpPort,
            "-c", "aiosmtpd.handlers.Mailbox", SinkDir);
        HostProcess.WaitForPort(ImapPort);
        HostProcess.WaitForPort(Pop3Port);
        HostProcess.WaitForPort(SmtpPort);
    }

    /// <summary>
    /// Puts a message into the user's folder (null: the Inbox). The Date header is now, the
    /// server's received date is the given one (or now), and seen sets the Seen flag.
    /// </summary>
    public MimeMessage Seed(string user, string subject, string? folder = null, bool seen = false,
        DateTime? received = null, string? attachmentName = null)
    {
        var message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse("sender@test.local"));
        message.To.Add(MailboxAddress.Parse(user));
        message.Subject = subject;
        message.Date = DateTimeOffset.Now;
        message.MessageId = MimeKit.Utils.MimeUtils.GenerateMessageId("test.local");
        var body = new BodyBuilder { TextBody = "Body of " + subject };
        if (attachmentName != null)
            body.Attachments.Add(attachmentName, System.Text.Encoding.UTF8.GetBytes("content of " + attachmentName));
        message.Body = body.ToMessageBody();

        var maildir = Path.Combine(_dir, "home", user, "Maildir");
        if (folder != null)
            maildir = Path.Combine(maildir, "." + folder);
        foreach (var sub in new[] { "new", "cur", "tmp" })
            Directory.CreateDirectory(Path.Combine(maildir, sub));
        // Dovecot numbers new mail in the order of the time that leads the file name.
        var name = $"{1_700_000_000 + Interlocked.Increment(ref _sequence)}.M1P{Environment.ProcessId}.test";
        var file = seen ? Path.Combine(maildir, "cur", name + ":2,S") : Path.Combine(maildir, "new", name);
        message.WriteTo(file);
        File.SetLastWriteTime(file, received ?? DateTime.Now);
        Chown(Path.Combine(_dir, "home", user));
        return message;
    }

    /// <summary>The messages the SMTP sink has received.</summary>
    public List<MimeMessage> Received()
    {
        var dir = Path.Combine(SinkDir, "new");
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(f => MimeMessage.Load(f)).ToList() : new();
    }

    private static void Chown(string path)
    {
        foreach (var p in Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories).Append(path))
            if (lchown(p, MailUid, MailUid) != 0)
                throw new InvalidOperationException("chown failed for " + p + " (the tests run as root)");
    }

    [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
    private static extern int lchown(string path, int owner, int group);

    public void Dispose()
    {
        _dovecot.Dispose();
        _smtp.Dispose();
        Directory.Delete(_dir, true);
    }
}
