#!/usr/bin/env python3
"""Stand-in for the SQL Server that CDataTier works on (SQL Server can't be had on these machines).

A TDS 7.4 endpoint on 127.0.0.1 that System.Data.SqlClient reaches with a plain connection string
(Data Source=127.0.0.1,PORT;Initial Catalog=...;User ID=...;Password=...; no encryption). The data
lives in a SQLite file. The database is created from the T-SQL schema script (and optional data
scripts) when the file is new; the script's CREATE PROCEDURE bodies are kept and run by name.
It runs what the client sends: SQL batches, parameterised queries (sp_executesql), stored
procedures with their parameters, and BeginTransaction/Commit/Rollback. T-SQL is turned into
SQLite by a few textual rewrites (schema names, IDENTITY, (max), SCOPE_IDENTITY(), N'...'). Results go
back in SQL Server's types: a column's type comes from its declared table type, from a
CAST(... AS type) around it, or else from its values. User name and password are not checked.

    python3 stubs/tds_server.py --port 14330 --db test.sqlite --schema 001_DataTier/sql/schema.sql [--data FILE ...]

It prints "ready" once it listens.
"""
import argparse
import collections
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import sys

COLLATION = b'\x09\x04\xd0\x00\x34'  # SQL_Latin1_General_CP1_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20

# --- T-SQL to SQLite ------------------------------------------------------------------------------

REWRITES = [
    (re.compile(r'(\[(db_owner|dbo)\]|\b(db_owner|dbo)\b)\s*\.\s*', re.I), ''),
    (re.compile(r'\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)', re.I), 'INTEGER'),
    (re.compile(r'\(\s*max\s*\)', re.I), ''),
    (re.compile(r'\bSCOPE_IDENTITY\s*\(\s*\)', re.I), 'last_insert_rowid()'),
    (re.compile(r"('(?:[^']|'')*')|\bN(?=')"), lambda match: match.group(1) or ''),  # N'text'
]
PROCEDURE = re.compile(r'\bCREATE\s+PROC(?:EDURE)?\s+(\S+)(.*?)\bAS\b(.*)$', re.I | re.S)
CAST = re.compile(r'^\s*CAST\s*\(.*\bAS\s+(\w+)\s*(\([^()]*\))?\s*\)\s*$', re.I | re.S)
GO = re.compile(r'^\s*GO\s*$', re.I | re.M)
COMMENT = re.compile(r"('(?:[^']|'')*')|--[^\n]*")


def to_sqlite(sql):
    for pattern, replacement in REWRITES:
        sql = pattern.sub(replacement, sql)
    return sql


def uncomment(sql):
    return COMMENT.sub(lambda match: match.group(1) or '', sql)


def statements(sql):
    """Splits on ';' outside quotes and brackets, leaving out '--' comments."""
    parts, current, quote = [], [], None
    for ch in uncomment(sql):
        if quote:
            current.append(ch)
            if ch == quote:
                quote = None
        elif ch in '\'"[':
            quote = ']' if ch == '[' else ch
            current.append(ch)
        elif ch == ';':
            parts.append(''.join(current))
            current = []
        else:
            current.append(ch)
    parts.append(''.join(current))
    return [part.strip() for part in parts if part.strip()]


def object_name(name):
    return name.split('.')[-1].strip('[]').lower()


# --- SQL Server types ----------------------------------------------------------------------------

Declared = collections.namedtuple('Declared', 'kind raw')
KINDS = {'int': 'int', 'integer': 'int', 'smallint': 'int', 'tinyint': 'int', 'bigint': 'bigint',
         'bit': 'bit', 'float': 'float', 'real': 'float', 'datetime': 'datetime',
         'nvarchar': 'str', 'nchar': 'str', 'varchar': 'str', 'char': 'str', 'ntext': 'str', 'text': 'str',
         'varbinary': 'bin', 'binary': 'bin', 'image': 'bin'}
for _name, _kind in KINDS.items():
    sqlite3.register_converter(_name, lambda raw, kind=_kind: Declared(kind, raw))


def column_kind(name, values):
    for value in values:
        if isinstance(value, Declared):
            return value.kind
    cast = CAST.match(name)
    if cast and cast.group(1).lower() in KINDS:
        return KINDS[cast.group(1).lower()]
    present = [value for value in values if value is not None]
    if present and all(isinstance(value, int) for value in present):
        return 'int' if all(-2**31 <= value < 2**31 for value in present) else 'bigint'
    if present and all(isinstance(value, (int, float)) for value in present):
        return 'float'
    if present and isinstance(present[0], bytes):
        return 'bin'
    return 'str'


def convert(kind, value):
    if value is None:
        return None
    if isinstance(value, Declared):
        value = value.raw if kind == 'bin' else value.raw.decode('utf-8')
    if kind in ('int', 'bigint'):
        return int(float(value))
    if kind == 'float':
        return float(value)
    if kind == 'bit':
        return float(value) != 0
    if kind == 'datetime':
        return datetime.datetime.fromisoformat(value)
    if kind == 'bin':
        return value if isinstance(value, bytes) else str(value).encode('utf-8')
    return value.decode('utf-8') if isinstance(value, bytes) else str(value)


def plp(data):
    return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\0\0\0\0'


TYPE_INFO = {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'bit': b'\x68\x01', 'float': b'\x6d\x08',
             'datetime': b'\x6f\x08', 'str': b'\xe7\xff\xff' + COLLATION, 'bin': b'\xa5\xff\xff'}


def encode(kind, value):
    if value is None:
        return b'\xff' * 8 if kind in ('str', 'bin') else b'\0'
    if kind == 'int':
        return b'\x04' + struct.pack('<i', value)
    if kind == 'bigint':
        return b'\x08' + struct.pack('<q', value)
    if kind == 'bit':
        return b'\x01' + bytes([value])
    if kind == 'float':
        return b'\x08' + struct.pack('<d', value)
    if kind == 'datetime':
        since = value - EPOCH
        return b'\x08' + struct.pack('<iI', since.days, round((since.seconds + since.microseconds / 1e6) * 300))
    return plp(value.encode('utf-16-le') if kind == 'str' else value)


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(kind, status, count=0):
    return struct.pack('<BHHQ', kind, status, 0, count)


def envchange(kind, new, old):
    return token(0xE3, bytes([kind, len(new)]) + new + bytes([len(old)]) + old)


def error(message):
    message = message[:2000]
    return token(0xAA, struct.pack('<iBBH', 50000, 1, 16, len(message)) + message.encode('utf-16-le') +
                 b_varchar('standin') + b'\0' + struct.pack('<i', 1))


def result_set(description, rows):
    names = [column[0] for column in description]
    kinds = [column_kind(name, [row[i] for row in rows]) for i, name in enumerate(names)]
    out = bytearray(b'\x81' + struct.pack('<H', len(names)))
    for name, kind in zip(names, kinds):
        out += struct.pack('<IH', 0, 1) + TYPE_INFO[kind] + b_varchar(name[:128])
    for row in rows:
        out += b'\xd1'
        for kind, value in zip(kinds, row):
            out += encode(kind, convert(kind, value))
    return bytes(out)


# --- Requests ------------------------------------------------------------------------------------

class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def skip_all_headers(self):
        length = self.unpack('<I')
        self.pos += length - 4

    def plp(self):
        if self.unpack('<Q') == 0xFFFFFFFFFFFFFFFF:
            return None
        data = bytearray()
        while True:
            n = self.unpack('<I')
            if n == 0:
                return bytes(data)
            data += self.take(n)

    def value(self):
        """One parameter value with its TYPE_INFO, as SQLite takes it."""
        kind = self.unpack('B')
        if kind in (0x26, 0x68, 0x6D, 0x6F):  # INTN, BITN, FLTN, DATETIMN
            self.take(1)
            data = self.take(self.unpack('B'))
            if not data:
                return None
            if kind == 0x26:
                return int.from_bytes(data, 'little', signed=True)
            if kind == 0x68:
                return int(data[0] != 0)
            if kind == 0x6D:
                return struct.unpack('<d' if len(data) == 8 else '<f', data)[0]
            days, ticks = struct.unpack('<iI', data)
            moment = EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
            return moment.isoformat('T', 'milliseconds')
        if kind in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):  # (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
            size = self.unpack('<H')
            if kind not in (0xA5, 0xAD):
                self.take(5)
            if size == 0xFFFF:
                data = self.plp()
            else:
                n = self.unpack('<H')
                data = None if n == 0xFFFF else self.take(n)
        elif kind in (0x63, 0x23, 0x22):  # NTEXT, TEXT, IMAGE
            self.take(4)
            if kind != 0x22:
                self.take(5)
            n = self.unpack('<I')
            data = None if n == 0xFFFFFFFF else self.take(n)
        else:
            raise ValueError('parameter type 0x%02x is not supported' % kind)
        if data is None or kind in (0xA5, 0xAD, 0x22):
            return data
        return data.decode('utf-16-le' if kind in (0xE7, 0xEF, 0x63) else 'cp1252')


class NoCaseDict(dict):
    def __getitem__(self, key):
        return dict.__getitem__(self, key.lower())


class Session(socketserver.BaseRequestHandler):
    procedures = {}
    database = None

    def setup(self):
        self.db = sqlite3.connect(self.database, detect_types=sqlite3.PARSE_DECLTYPES,
                                  isolation_level=None, timeout=30, check_same_thread=False)
        self.transactions = 0

    def finish(self):
        self.db.close()

    def receive(self, n):
        data = bytearray()
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return bytes(data)

    def message(self):
        payload, first_status = bytearray(), None
        while True:
            header = self.receive(8)
            if header is None:
                return None, None, None
            kind, status, length = struct.unpack('>BBH', header[:4])
            first_status = status if first_status is None else first_status
            payload += self.receive(length - 8)
            if status & 1:
                return kind, first_status, bytes(payload)

    def send(self, data):
        size = 4096 - 8
        chunks = [data[i:i + size] for i in range(0, len(data), size)] or [b'']
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.request.sendall(struct.pack('>BBHHBB', 4, int(last), len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        while True:
            kind, status, payload = self.message()
            if kind is None:
                return
            if status & 0x08 and self.db.in_transaction:
                self.db.execute('ROLLBACK')
            handler = {0x12: self.prelogin, 0x10: self.login, 0x01: self.batch, 0x03: self.rpc,
                       0x0E: self.transaction, 0x06: self.attention}.get(kind)
            self.send(handler(payload) if handler else error('packet type 0x%02x is not supported' % kind) +
                      done(DONE, DONE_ERROR))

    def prelogin(self, payload):
        options = [(0, b'\x0f\0\0\0\0\0'), (1, b'\x02'), (2, b'\0'), (3, b''), (4, b'\0')]
        offset, head, data = 5 * len(options) + 1, b'', b''
        for option, value in options:
            head += struct.pack('>BHH', option, offset + len(data), len(value))
            data += value
        return head + b'\xff' + data

    def login(self, payload):
        ack = b'\x01\x74\x00\x00\x04' + b_varchar('sqlite stand-in') + b'\x0f\0\0\0'
        return (token(0xE3, b'\x01' + b_varchar('standin') + b_varchar('master')) +
                envchange(7, COLLATION, b'') + token(0xAD, ack) + done(DONE, 0))

    def attention(self, payload):
        return done(DONE, DONE_ATTN)

    def transaction(self, payload):
        reader = Reader(payload)
        reader.skip_all_headers()
        request = reader.unpack('<H')
        if request == 5:
            self.db.execute('BEGIN')
            self.transactions += 1
            return envchange(8, struct.pack('<Q', self.transactions), b'') + done(DONE, 0)
        descriptor = struct.pack('<Q', self.transactions)
        if request == 7:
            self.db.execute('COMMIT')
            return envchange(9, b'', descriptor) + done(DONE, 0)
        if request == 8:
            self.db.execute('ROLLBACK')
            return envchange(10, b'', descriptor) + done(DONE, 0)
        return error('transaction request %d is not supported' % request) + done(DONE, DONE_ERROR)

    def run(self, sql, parameters, done_kind):
        out = bytearray()
        for statement in statements(to_sqlite(sql)):
            cursor = self.db.execute(statement, parameters)
            if cursor.description:
                rows = cursor.fetchall()
                out += result_set(cursor.description, rows)
                count = len(rows)
            else:
                count = max(cursor.rowcount, 0)
            out += done(done_kind, DONE_MORE | DONE_COUNT, count)
        return out

    def batch(self, payload):
        reader = Reader(payload)
        reader.skip_all_headers()
        try:
            out = self.run(payload[reader.pos:].decode('utf-16-le'), {}, DONE)
        except Exception as e:
            return bytes(error(str(e)) + done(DONE, DONE_ERROR))
        if not out:
            return done(DONE, 0)
        out[-12] &= ~DONE_MORE  # the last DONE's status
        return bytes(out)

    def rpc(self, payload):
        reader = Reader(payload)
        reader.skip_all_headers()
        length = reader.unpack('<H')
        if length == 0xFFFF:
            name = {10: 'sp_executesql'}.get(reader.unpack('<H'))
        else:
            name = reader.take(2 * length).decode('utf-16-le')
        reader.take(2)
        try:
            parameters = []
            while reader.pos < len(payload) and payload[reader.pos] not in (0x80, 0xFF):
                parameter = reader.take(2 * reader.unpack('B')).decode('utf-16-le').lstrip('@')
                reader.take(1)
                parameters.append((parameter.lower(), reader.value()))
            if name is None:
                raise ValueError('only sp_executesql is served by number')
            if object_name(name) == 'sp_executesql':
                sql, parameters = parameters[0][1], parameters[2:]
            elif object_name(name) in self.procedures:
                sql = self.procedures[object_name(name)]
            else:
                raise ValueError("Could not find stored procedure '%s'." % name)
            out = self.run(sql, NoCaseDict(parameters), DONEINPROC)
        except Exception as e:
            return bytes(error(str(e)) + done(DONEPROC, DONE_ERROR))
        return bytes(out + b'\x79' + struct.pack('<i', 0) + done(DONEPROC, 0))


def load_scripts(database, schema, data):
    """Keeps the procedures of the schema; runs the rest of the scripts on a new database."""
    new = not os.path.exists(database)
    db = sqlite3.connect(database, isolation_level=None)
    for path in [schema] + data:
        with open(path, encoding='utf-8-sig') as script:
            for part in GO.split(script.read()):
                procedure = PROCEDURE.search(uncomment(part))
                if procedure:
                    Session.procedures[object_name(procedure.group(1))] = procedure.group(3)
                elif new:
                    for statement in statements(to_sqlite(part)):
                        db.execute(statement)
    db.close()


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, required=True)
    parser.add_argument('--db', required=True, help='SQLite file, created when it is missing')
    parser.add_argument('--schema', required=True, help='T-SQL schema script')
    parser.add_argument('--data', nargs='*', default=[], help='T-SQL data scripts for a new database')
    args = parser.parse_args()
    load_scripts(args.db, args.schema, args.data)
    Session.database = args.db
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', args.port), Session) as server:
        print('ready', flush=True)
        server.serve_forever()


if __name__ == '__main__':
    sys.exit(main())
