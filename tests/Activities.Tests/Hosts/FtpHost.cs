namespace Activities.Tests.Hosts;

/// <summary>
/// An FTP server (Debian's python3-pyftpdlib, Hosts/ftpd.py) on 127.0.0.1 with one user whose
/// root is a fresh temporary folder.
/// </summary>
public sealed class FtpHost : IDisposable
{
    private readonly HostProcess _process;

    public string Root { get; } = Directory.CreateTempSubdirectory("ftproot").FullName;
    public string Server => "127.0.0.1";
    public int Port { get; }
    public string User => "tester";
    public string Password => "secret";

    public FtpHost()
    {
        _process = new HostProcess(HostProcess.Python, HostProcess.HostFile("ftpd.py"), Root, User, Password);
        Port = int.Parse(_process.WaitForLine("PORT "));
    }

    /// <summary>A path under the server root, for seeding and checking the remote tree.</summary>
    public string Local(string remotePath) => Path.Combine(Root, remotePath.TrimStart('/'));

    public void Dispose()
    {
        _process.Dispose();
        Directory.Delete(Root, true);
    }
}
