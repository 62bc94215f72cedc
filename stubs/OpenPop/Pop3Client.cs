// Stand-in for OpenPop.NET's OpenPop.Pop3.Pop3Client (the package is not served): the members the
// Email pack calls, handed on to MailKit's POP3 client. Messages are numbered from 1, as in OpenPop.
using System;
using System.Net.Security;
using MailKit.Security;
using OpenPop.Mime;

namespace OpenPop.Pop3
{
    public enum AuthenticationMethod
    {
        Auto
    }

    public class Pop3Client : IDisposable
    {
        private readonly MailKit.Net.Pop3.Pop3Client _client = new MailKit.Net.Pop3.Pop3Client();

        /// <summary>
        /// useSsl connects with TLS from the start (POP3S). MailKit has one timeout for both
        /// directions, so the receive timeout is used and sendTimeout is not.
        /// </summary>
        public void Connect(string hostname, int port, bool useSsl, int receiveTimeout, int sendTimeout,
            RemoteCertificateValidationCallback certificateValidator)
        {
            _client.Timeout = receiveTimeout;
            if (certificateValidator != null)
                _client.ServerCertificateValidationCallback = certificateValidator;
            _client.Connect(hostname, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        public void Authenticate(string username, string password, AuthenticationMethod authenticationMethod)
        {
            _client.Authenticate(username, password);
        }

        public int GetMessageCount() => _client.Count;

        public Message GetMessage(int messageNumber) => new Message(_client.GetMessage(messageNumber - 1));

        /// <summary>Marks the message; the server removes it when the session ends (QUIT on Dispose).</summary>
        public void DeleteMessage(int messageNumber) => _client.DeleteMessage(messageNumber - 1);

        public void Dispose()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
            _client.Dispose();
        }
    }
}
