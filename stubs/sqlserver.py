# Stand-in for the program's SQL Server: prints each stored-procedure call.
import socket, struct, sys

DONE = bytes(12)


def word(p):
    return b[p] + 256 * b[p + 1]


def text(p, n):
    return b[p:p + n].decode('utf-16le')


server = socket.create_server(('127.0.0.1', int(sys.argv[1])))
while True:
    c, b = server.accept()[0], b''
    f = c.makefile('rb')
    while h := f.read(8):
        b += f.read(h[2] * 256 + h[3] - 8)
        if not h[1] & 1:
            continue
        if h[0] == 0x12:  # PRELOGIN: no encryption
            r = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 255]) + bytes(6) + b'\2'
        elif h[0] == 0x10:  # LOGIN7: collation, LOGINACK, DONE
            r = b'\xe3\10\0\7\5\11\4\xd0\0\x34\0\xad\12\0\1\x74\0\0\4\0' + bytes(4) + b'\xfd' + DONE
        else:  # RPC: name, NVARCHAR parameters
            p = word(0)
            n = 2 * word(p)
            call = [text(p + 2, n)]
            p += 4 + n
            while p < len(b):
                n = 2 * b[p]
                v = word(p + n + 10)
                call.append(text(p + 1, n) + '=' + text(p + n + 12, v))
                p += n + 12 + v
            print(' '.join(call), flush=True)
            r = b'\xfe' + DONE + b'\xfd' + DONE
        c.sendall(struct.pack('>BBHHBB', 4, 1, len(r) + 8, 0, 1, 0) + r)
        b = b''
    c.close()
