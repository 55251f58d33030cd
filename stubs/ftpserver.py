#!/usr/bin/python3
# 替身：MimeTro 所连的 FTP 服务器（宿主，这里不重建），只监听 127.0.0.1。
# FTP 的工作（登录、LIST、NLST、MDTM、RETR、STOR、MKD、DELE、被动模式）全由 pyftpdlib 完成，
# 本文件只把 LIST 改成 BLLUpdate 读得懂的 MS-DOS 格式。
# 用法：python3 stubs/ftpserver.py <根目录> <端口> <用户名> <密码>
import os
import stat
import sys
import time

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class MsDosFS(AbstractedFS):
    def format_list(self, basedir, listing, ignore_err=True):
        for name in listing:
            path = os.path.join(basedir, name)
            try:
                st = self.stat(path)
            except OSError:
                if ignore_err:
                    continue
                raise
            when = time.strftime('%m-%d-%y  %I:%M%p', time.localtime(st.st_mtime))
            if stat.S_ISDIR(st.st_mode):
                line = '%s       <DIR>          %s\r\n' % (when, name)
            else:
                line = '%s %20d %s\r\n' % (when, st.st_size, name)
            yield line.encode('utf8', self.cmd_channel.unicode_errors)


def main():
    root, port, user, password = sys.argv[1], int(sys.argv[2]), sys.argv[3], sys.argv[4]
    authorizer = DummyAuthorizer()
    authorizer.add_user(user, password, root, perm='elradfmwMT')
    handler = FTPHandler
    handler.authorizer = authorizer
    handler.abstracted_fs = MsDosFS
    server = FTPServer(('127.0.0.1', port), handler)
    server.serve_forever()


if __name__ == '__main__':
    main()
