"""FTP test host for the FTP pack's tests: Debian's pyftpdlib on 127.0.0.1.

Usage: /usr/bin/python3 ftpd.py ROOT USER PASSWORD
Listens on a free port and prints "PORT <n>" once it accepts connections.
Two answers follow common Linux servers (vsftpd, ProFTPD) rather than pyftpdlib's own:
SIZE is answered in ASCII mode too, and NLST of a named folder gives each name with
that folder's path in front ("NLST docs" -> "docs/a.txt").
"""
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def pre_process_command(self, line, cmd, arg):
        self._raw_arg = arg
        return super().pre_process_command(line, cmd, arg)

    def ftp_SIZE(self, path):
        kept, self._current_type = self._current_type, 'i'
        try:
            return super().ftp_SIZE(path)
        finally:
            self._current_type = kept

    def ftp_NLST(self, path):
        prefix = (self._raw_arg or '').rstrip('/')
        if not prefix or not self.fs.isdir(path):
            return super().ftp_NLST(path)
        try:
            names = sorted(self.run_as_current_user(self.fs.listdir, path))
        except OSError as err:
            self.respond('550 %s.' % err.strerror)
            return
        data = ''.join('%s/%s\r\n' % (prefix, n) for n in names)
        self.push_dtp_data(data.encode('utf8'), cmd='NLST')
        return path


def main():
    root, user, password = sys.argv[1:4]
    authorizer = DummyAuthorizer()
    authorizer.add_user(user, password, root, perm='elradfmwMT')
    Handler.authorizer = authorizer
    Handler.passive_ports = None
    server = FTPServer(('127.0.0.1', 0), Handler)
    print('PORT %d' % server.socket.getsockname()[1], flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
