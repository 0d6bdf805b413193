#!/usr/bin/env python3
"""Stand-in for SQL Server, for running and testing this program where no SQL Server can be had.

It is not SQL Server. It speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses
(PRELOGIN without encryption, LOGIN7, SQL batches and sp_executesql RPCs) and keeps the tables of
src/schema.sql in a SQLite file. Each statement runs in SQLite as it is written, but for the T-SQL
forms that UpLoadService uses: top n, if exists (...) begin ... end else begin ... end,
... if @@rowcount = 0 ..., and GETDATE().

    sqlserver.py PORT SQLITE_FILE USER PASSWORD
"""
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import sys
import threading
import uuid

SCHEMA = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'schema.sql')
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)
MORE, ERROR, COUNT = 0x01, 0x02, 0x10


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def error(message, number=50000, severity=16):
    return token(0xAA, struct.pack('<iBB', number, 1, severity) + us_varchar(message)
                 + b_varchar('') + b_varchar('') + struct.pack('<i', 1))


def column_types(schema):
    """Column name (lower case) -> T-SQL type, as the schema declares it."""
    return {name.lower(): kind.lower() for name, kind in
            re.findall(r'\[(\w+)\]\s+(uniqueidentifier|nvarchar|int|bit|datetime)\b', schema, re.I)}


def type_info(kind):
    return {'uniqueidentifier': b'\x24\x10', 'int': b'\x26\x04', 'bit': b'\x68\x01',
            'datetime': b'\x6f\x08'}.get(kind, b'\xe7\xff\xff' + COLLATION)


def encode(kind, value):
    if kind == 'nvarchar':
        if value is None:
            return b'\xff' * 8
        data = str(value).encode('utf-16-le')
        chunk = struct.pack('<I', len(data)) + data if data else b''
        return struct.pack('<Q', len(data)) + chunk + b'\x00' * 4
    if value is None:
        return b'\x00'
    if kind == 'uniqueidentifier':
        return b'\x10' + uuid.UUID(value).bytes_le
    if kind == 'int':
        return b'\x04' + struct.pack('<i', value)
    if kind == 'bit':
        return b'\x01' + bytes([1 if value else 0])
    delta = datetime.datetime.fromisoformat(value) - EPOCH
    return b'\x08' + struct.pack('<iI', delta.days, round((delta.seconds + delta.microseconds / 1e6) * 300))


def decode(kind, raw):
    """A fixed-length nullable value of an RPC parameter."""
    if not raw:
        return None
    if kind == 0x24:
        return str(uuid.UUID(bytes_le=raw)).upper()
    if kind == 0x6F:
        days, ticks = struct.unpack('<iI', raw)
        moment = EPOCH + datetime.timedelta(days=days, seconds=ticks / 300)
        return moment.isoformat(' ', 'milliseconds')
    return int.from_bytes(raw, 'little', signed=kind != 0x68)


def parameters(data, pos):
    """The parameters of an RPC request: a list of (name, value)."""
    result = []
    while pos < len(data):
        size = data[pos]
        name = data[pos + 1:pos + 1 + 2 * size].decode('utf-16-le')
        kind = data[pos + 2 + 2 * size]
        pos += 3 + 2 * size
        if kind == 0xE7:  # nvarchar
            size, = struct.unpack_from('<H', data, pos)
            pos += 7
            if size == 0xFFFF:  # nvarchar(max): PLP chunks
                total, = struct.unpack_from('<Q', data, pos)
                pos += 8
                value = None if total == 0xFFFFFFFFFFFFFFFF else b''
                while value is not None:
                    size, = struct.unpack_from('<I', data, pos)
                    pos += 4
                    if not size:
                        break
                    value += data[pos:pos + size]
                    pos += size
            else:
                size, = struct.unpack_from('<H', data, pos)
                value = None if size == 0xFFFF else data[pos + 2:pos + 2 + size]
                pos += 2 + (0 if size == 0xFFFF else size)
            value = None if value is None else value.decode('utf-16-le')
        else:  # uniqueidentifier, intn, bitn, datetimen
            size = data[pos + 1]
            value = decode(kind, data[pos + 2:pos + 2 + size])
            pos += 2 + size
        result.append((name, value))
    return result


class Database:
    def __init__(self, path):
        with open(SCHEMA) as schema:
            script = schema.read()
        self.types = column_types(script)
        create = not os.path.exists(path)
        self.connection = sqlite3.connect(path, isolation_level=None, check_same_thread=False)
        if create:
            # Text and ids compare without case, as under SQL Server's default collation.
            self.connection.executescript(re.sub(r'\b(uniqueidentifier|nvarchar\(\w+\))',
                                                 'text collate nocase', script, flags=re.I))
        self.lock = threading.Lock()

    def run(self, sql, values):
        """Runs a batch; returns its result sets and counts as a list of (tokens, count)."""
        sql = re.sub(r'\bgetdate\(\)', "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')", sql, flags=re.I)
        branch = re.match(r'\s*if\s+exists\s*\((.*?)\)\s*begin\b(.*)\bend\s+else\s+begin\b(.*)\bend\s*$',
                          sql, re.I | re.S)
        if branch:
            found = self.connection.execute(branch[1], values).fetchone() is not None
            return self.run(branch[2] if found else branch[3], values)
        step = re.match(r'(.*)\bif\s+@@rowcount\s*=\s*0\b(.*)$', sql, re.I | re.S)
        if step:
            results = self.run(step[1], values)
            return results + (self.run(step[2], values) if not results[-1][1] else [])
        top = re.match(r'\s*select\s+top\s+(\d+)\s+(.*)$', sql, re.I | re.S)
        if top:
            sql = 'select %s limit %s' % (top[2], top[1])
        cursor = self.connection.execute(sql, values)
        if not cursor.description:
            return [(b'', max(cursor.rowcount, 0))]
        rows = cursor.fetchall()
        kinds = [self.types.get(column[0].lower(), 'nvarchar') for column in cursor.description]
        tokens = struct.pack('<BH', 0x81, len(kinds)) + b''.join(
            struct.pack('<IH', 0, 1) + type_info(kind) + b_varchar(column[0])
            for kind, column in zip(kinds, cursor.description))
        for row in rows:
            tokens += b'\xd1' + b''.join(encode(kind, value) for kind, value in zip(kinds, row))
        return [(tokens, len(rows))]

    def answer(self, sql, values):
        with self.lock:
            try:
                results = self.run(sql, values)
            except Exception as e:
                return error(str(e)) + done(ERROR)
        return b''.join(tokens + done(COUNT | (MORE if i < len(results) - 1 else 0), count)
                        for i, (tokens, count) in enumerate(results))


class Session(socketserver.StreamRequestHandler):
    def receive(self):
        """One request: its packet type and its data, over as many packets as it spans."""
        data = b''
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None, None
            kind, status, size = struct.unpack('>BBH', header[:4])
            data += self.rfile.read(size - 8)
            if status & 1:
                return kind, data

    def send(self, data, kind=0x04):
        chunks = [data[i:i + 4088] for i in range(0, len(data), 4088)] or [b'']
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.wfile.write(struct.pack('>BBHHBB', kind, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0) + chunk)
        self.wfile.flush()

    def login(self, data):
        def field(offset):
            start, length = struct.unpack_from('<HH', data, offset)
            return data[start:start + 2 * length]
        user = field(40).decode('utf-16-le')
        password = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
        if (user, password) != (self.server.user, self.server.password):
            return error("Login failed for user '%s'." % user, 18456, 14) + done(ERROR)
        size = str(struct.unpack_from('<I', data, 8)[0])
        return (token(0xE3, b'\x01' + b_varchar(field(68).decode('utf-16-le') or 'master') + b_varchar('master'))
                + token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
                + token(0xAD, b'\x01' + struct.pack('>I', 0x74000004) + b_varchar('SQL Server') + bytes([11, 0, 0, 0]))
                + token(0xE3, b'\x04' + b_varchar(size) + b_varchar(size))
                + done(0))

    def handle(self):
        database = self.server.database
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:  # PRELOGIN: version 11.0, encryption not supported
                self.send(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes([11, 0, 0, 0, 0, 0]) + b'\x02')
            elif kind == 0x10:
                self.send(self.login(data))
            elif kind == 0x01:  # SQL batch, after ALL_HEADERS
                self.send(database.answer(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'), {}))
            elif kind == 0x03:  # RPC: only sp_executesql (procedure id 10)
                pos = struct.unpack_from('<I', data)[0]
                if struct.unpack_from('<HH', data, pos) != (0xFFFF, 10):
                    self.send(error('Only sp_executesql is supported.') + done(ERROR))
                    continue
                values = parameters(data, pos + 6)
                self.send(database.answer(values[0][1], {name.lstrip('@'): value for name, value in values[2:]}))
            else:
                self.send(error('Request type %d is not supported.' % kind) + done(ERROR))


def main():
    port, path, user, password = sys.argv[1:5]
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', int(port)), Session)
    server.daemon_threads = True
    server.database, server.user, server.password = Database(path), user, password
    server.serve_forever()


if __name__ == '__main__':
    main()
