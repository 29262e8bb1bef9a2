#!/usr/bin/env python3
# Stand-in for SQL Server, not SQL Server: it speaks just the part of TDS 7.4 that Mono's SqlClient
# uses to call a stored procedure (PRELOGIN without TLS, LOGIN7, RPC) and runs the SQL in SQLite.
# Usage: sqlserver.py PORT FILE.sql...  Each file is run batch by batch (lines holding GO split them);
# a CREATE PROCEDURE batch is kept by its name, and a call runs its body with the call's parameters.
import re, socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(":memory:", check_same_thread=False)
lock = threading.Lock()
procedures = {}


def load(path):
    with open(path, encoding="utf-8") as f:
        for batch in re.split(r"(?im)^\s*GO\s*$", f.read()):
            proc = re.match(r"(?is)\s*(?:--[^\n]*\n\s*)*CREATE\s+PROC(?:EDURE)?\s+(\S+).*?\bAS\b(.*)", batch)
            if proc:
                procedures[proc.group(1)] = proc.group(2).strip()
            elif batch.strip():
                db.executescript(batch)


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(kind, status, count):
    return bytes([kind]) + struct.pack("<HHQ", status, 0, count)


COLLATION = bytes.fromhex("0904d00034")


def results(names, rows):
    ints = [all(type(r[i]) is int for r in rows if r[i] is not None) and any(r[i] is not None for r in rows)
            for i in range(len(names))]
    out = bytearray(b"\x81" + struct.pack("<H", len(names)))
    for name, is_int in zip(names, ints):
        kind = b"\x26\x08" if is_int else b"\xe7" + struct.pack("<H", 8000) + COLLATION
        out += struct.pack("<IH", 0, 1) + kind + b_varchar(name)
    for row in rows:
        out += b"\xd1"
        for value, is_int in zip(row, ints):
            if value is None:
                out += b"\x00" if is_int else b"\xff\xff"
            elif is_int:
                out += b"\x08" + struct.pack("<q", value)
            else:
                data = str(value).encode("utf-16-le")
                out += struct.pack("<H", len(data)) + data
    return bytes(out) + done(0xFE, 0x10, len(rows))


def error(message):
    text = message.encode("utf-16-le")
    body = struct.pack("<iBBH", 50000, 1, 16, len(text) // 2) + text + b_varchar("sqlserver.py") + b"\x00"
    return token(0xAA, body + struct.pack("<i", 1)) + done(0xFE, 0x02, 0)


def call(message):
    pos = struct.unpack_from("<I", message)[0]
    length = struct.unpack_from("<H", message, pos)[0]
    name = message[pos + 2:pos + 2 + length * 2].decode("utf-16-le")
    pos += 2 + length * 2 + 2
    params = {}
    while pos < len(message):
        length = message[pos]
        key = message[pos + 1:pos + 1 + length * 2].decode("utf-16-le").lstrip("@")
        pos += 1 + length * 2 + 1 + 1 + 2 + 5
        size = struct.unpack_from("<H", message, pos)[0]
        pos += 2
        params[key] = None if size == 0xFFFF else message[pos:pos + size].decode("utf-16-le")
        pos += 0 if size == 0xFFFF else size
    if name not in procedures:
        return error("Could not find stored procedure '%s'." % name)
    try:
        with lock:
            cursor = db.execute(procedures[name], params)
            rows = cursor.fetchall()
        return results([c[0] for c in cursor.description or []], rows)
    except sqlite3.Error as e:
        return error(str(e))


def login():
    database = bytes([1]) + b_varchar("master") + b_varchar("master")
    collation = bytes([7, 5]) + COLLATION + b"\x00"
    ack = b"\x01" + bytes.fromhex("74000004") + b_varchar("sqlserver.py") + bytes([11, 0, 0, 0])
    return token(0xE3, database) + token(0xE3, collation) + token(0xAD, ack) + done(0xFD, 0, 0)


class Handler(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def handle(self):
        try:
            while True:
                message, status = b"", 0
                while not status & 1:
                    kind, status, length = struct.unpack(">BBH", self.read(8)[:4])
                    message += self.read(length - 8)
                if kind == 0x12:
                    answer = b"\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff" + bytes([11, 0, 0, 0, 0, 0, 2])
                elif kind == 0x10:
                    answer = login()
                elif kind == 0x03:
                    answer = call(message)
                else:
                    answer = error("Unsupported request type %d." % kind)
                chunks = [answer[i:i + 4088] for i in range(0, len(answer), 4088)] or [b""]
                for number, chunk in enumerate(chunks, 1):
                    last = 1 if number == len(chunks) else 0
                    header = struct.pack(">BBHHBB", 4, last, len(chunk) + 8, 0, number % 256, 0)
                    self.request.sendall(header + chunk)
        except (EOFError, ConnectionError):
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    for path in sys.argv[2:]:
        load(path)
    Server(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
