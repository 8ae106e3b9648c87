#!/usr/bin/env python3
"""SQL Server stand-in (SQL Server cannot be had on these machines), standard library only.

Speaks TDS 7.4 to SqlClient on 127.0.0.1: PRELOGIN (no encryption), LOGIN7 (the database name
picks the SQLite file), SQL batches, RPC (sp_executesql and stored procedures made with CREATE
PROCEDURE) and transaction requests. It keeps one SQLite file per database in --data, made from
--schema/<database>.sql (then --seed/<database>.sql) when missing, and turns the T-SQL that the
site sends into SQLite. Results come back typed (bit, int, float, datetime, nvarchar); SQL errors
come back as ERROR tokens, so SqlClient throws SqlException.
"""
import argparse
import datetime
import glob
import os
import re
import socketserver
import sqlite3
import struct

COLLATION = b'\x09\x04\xd0\x00\x34'
EPOCH = datetime.datetime(1900, 1, 1)
DATE_FORMATS = ('%Y-%m-%d %H:%M:%S', '%Y-%m-%d %H:%M:%S.%f', '%Y-%m-%d', '%m/%d/%Y %H:%M:%S')
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
MORE, ERROR, COUNT = 0x1, 0x2, 0x10
PROC_IDS = {10: 'sp_executesql'}


def to_datetime(raw):
    text = raw.decode() if isinstance(raw, bytes) else raw
    for fmt in DATE_FORMATS:
        try:
            return datetime.datetime.strptime(text, fmt)
        except ValueError:
            pass
    return text


sqlite3.register_converter('BIT', lambda raw: bool(int(raw)))
sqlite3.register_converter('DATETIME', to_datetime)


# ---------------------------------------------------------------- T-SQL to SQLite

def calls(sql, name, rewrite):
    """Rewrites each name(arg, ...) call, arguments split at top-level commas."""
    pattern = re.compile(r'\b%s\s*\(' % name, re.I)
    while True:
        m = pattern.search(sql)
        if not m:
            return sql
        depth, i, args, start = 1, m.end(), [], m.end()
        while depth:
            c = sql[i]
            if c == '(':
                depth += 1
            elif c == ')':
                depth -= 1
            if (c == ',' and depth == 1) or depth == 0:
                args.append(sql[start:i].strip())
                start = i + 1
            i += 1
        sql = sql[:m.start()] + rewrite(args) + sql[i:]


def top_to_limit(sql):
    """TOP n moves to a LIMIT n at the end of its own SELECT."""
    while True:
        m = re.search(r'\btop\s*\(?\s*(\d+)\s*\)?', sql, re.I)
        if not m:
            return sql
        depth, i = 0, m.end()
        while i < len(sql) and depth >= 0:
            depth += (sql[i] == '(') - (sql[i] == ')')
            i += 1
        end = i - 1 if depth < 0 else len(sql)
        sql = sql[:m.start()] + sql[m.end():end].rstrip() + ' LIMIT ' + m.group(1) + sql[end:]


def translate(sql):
    sql = re.sub(r'\bwith\s*\(\s*nolock\s*\)|\(\s*nolock\s*\)', ' ', sql, flags=re.I)
    sql = re.sub(r"\bN'", "'", sql)
    sql = re.sub(r'\[dbo\]\.|\bdbo\.|(?<=char)\s*\(\s*max\s*\)', '', sql, flags=re.I)
    sql = re.sub(r"serverproperty\s*\(\s*'EngineEdition'\s*\)", '3', sql, flags=re.I)
    # The business date's day with the time of now.
    sql = re.sub(r'cast\s*\(\s*floor\s*\(\s*cast\s*\(\s*(\w+)\s+as\s+float\s*\)\s*\)\s+as\s+datetime\s*\)\s*\+\s*'
                 r'convert\s*\(\s*time\s*,\s*getdate\s*\(\s*\)\s*\)', r"(date(\1) || ' ' || time('now', 'localtime'))",
                 sql, flags=re.I)
    sql = re.sub(r'\bgetdate\s*\(\s*\)', "datetime('now', 'localtime')", sql, flags=re.I)
    sql = calls(sql, 'dateadd', lambda a: "datetime(%s, '%+d %ss')" % (a[2], int(a[1]), a[0].lower()))
    sql = top_to_limit(sql)
    sql = re.sub(r'^\s*insert\s+(?!into\b)', 'INSERT INTO ', sql, flags=re.I)
    sql = re.sub(r'^\s*delete\s+(?!from\b)', 'DELETE FROM ', sql, flags=re.I)
    m = re.match(r'\s*update\s+(\w+)\s+set\s+(.*?)\s+from\s+(\w+)\s+(\w+)\s+where\s+(.*)$', sql, re.I | re.S)
    if m and m.group(1).lower() == m.group(4).lower():
        unalias = lambda text: re.sub(r'\b%s\.' % m.group(1), '', text, flags=re.I)
        sql = 'UPDATE %s SET %s WHERE %s' % (m.group(3), unalias(m.group(2)), unalias(m.group(5)))
    return sql


def statements(sql):
    """Splits a batch at semicolons outside quotes."""
    parts, start, quoted = [], 0, False
    for i, c in enumerate(sql):
        if c == "'":
            quoted = not quoted
        elif c == ';' and not quoted:
            parts.append(sql[start:i])
            start = i + 1
    parts.append(sql[start:])
    return [p for p in parts if p.strip()]


class Database:
    def __init__(self, path):
        self.db = sqlite3.connect(path, timeout=30, isolation_level=None, detect_types=sqlite3.PARSE_DECLTYPES)
        self.db.execute('CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY, params TEXT, body TEXT)')

    def run(self, sql, params=None):
        """Runs a batch; yields (column names, rows) or (None, row count) per statement."""
        m = re.match(r'\s*create\s+proc(?:edure)?\s+([\w\[\].]+)(.*?)\bas\b(.*)$', sql, re.I | re.S)
        if m:
            body = re.sub(r'^\s*begin\b(.*)\bend\s*$', r'\1', m.group(3), flags=re.I | re.S)
            name = translate(m.group(1)).strip('[]').lower()
            self.db.execute('INSERT OR REPLACE INTO __procedures VALUES (?, ?, ?)', (name, m.group(2), body))
            yield None, 0
            return
        for statement in statements(sql):
            if re.match(r'\s*set\s', statement, re.I):
                yield None, 0
                continue
            cursor = self.db.execute(translate(statement), params or {})
            if cursor.description:
                yield [d[0] for d in cursor.description], cursor.fetchall()
            else:
                yield None, max(cursor.rowcount, 0)

    def procedure(self, name, params):
        row = self.db.execute('SELECT params, body FROM __procedures WHERE name = ?',
                              (translate(name).strip('[]').lower(),)).fetchone()
        if row is None:
            raise sqlite3.OperationalError("Could not find stored procedure '%s'." % name)
        declared = dict((p[1:], None) for p in re.findall(r'@\w+', row[0]))
        declared.update(params)
        return self.run(row[1], declared)


# ---------------------------------------------------------------- TDS

def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(kind, status, count=0):
    return struct.pack('<BHHQ', kind, status, 0xC1, count)


def error(message, number=50000):
    body = struct.pack('<iBB', number, 1, 16) + us_varchar(message) + b_varchar('standin') + b_varchar('') + \
        struct.pack('<i', 1)
    return token(0xAA, body)


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack('<' + fmt, self.take(struct.calcsize('<' + fmt)))[0]

    def b_varchar(self):
        return self.take(self.unpack('B') * 2).decode('utf-16-le')

    def plp(self):
        if self.unpack('Q') == 0xFFFFFFFFFFFFFFFF:
            return None
        chunks = []
        while True:
            size = self.unpack('I')
            if not size:
                return b''.join(chunks)
            chunks.append(self.take(size))

    def value(self):
        """One RPC parameter value: TYPE_INFO, then the value, as a Python value for SQLite."""
        kind = self.unpack('B')
        if kind in (0x26, 0x68, 0x6D, 0x6F, 0x6E, 0x24, 0x6A, 0x6C):
            scale = self.take(3)[2] if kind in (0x6A, 0x6C) else self.take(1)[0] * 0
            raw = self.take(self.unpack('B'))
            if not raw:
                return None
            if kind == 0x26:
                return int.from_bytes(raw, 'little', signed=len(raw) > 1)
            if kind == 0x68:
                return raw[0]
            if kind == 0x6D:
                return struct.unpack('<d' if len(raw) == 8 else '<f', raw)[0]
            if kind == 0x6F:
                days, ticks = struct.unpack('<iI' if len(raw) == 8 else '<HH', raw)
                ticks = ticks / 300.0 if len(raw) == 8 else ticks * 60
                return (EPOCH + datetime.timedelta(days=days, seconds=ticks)).strftime('%Y-%m-%d %H:%M:%S')
            if kind == 0x6E:
                return (struct.unpack('<i', raw[:4])[0] << 32 | struct.unpack('<I', raw[4:])[0]) / 10000.0
            if kind == 0x24:
                return raw.hex()
            return (1 if raw[0] else -1) * int.from_bytes(raw[1:], 'little') / 10.0 ** scale
        if kind in (0x28, 0x29, 0x2A, 0x2B):
            scale = self.unpack('B') if kind != 0x28 else 0
            raw = self.take(self.unpack('B'))
            if not raw:
                return None
            size = {0: 3, 1: 3, 2: 3, 3: 4, 4: 4, 5: 5, 6: 5, 7: 5}[scale] if kind != 0x28 else 0
            moment = datetime.datetime(1, 1, 1)
            if kind != 0x28:
                moment += datetime.timedelta(seconds=int.from_bytes(raw[:size], 'little') / 10.0 ** scale)
            if kind != 0x29:
                moment += datetime.timedelta(days=int.from_bytes(raw[size:size + 3], 'little'))
            return moment.strftime('%Y-%m-%d %H:%M:%S')
        if kind in (0xE7, 0xA7, 0xEF, 0xAF, 0xA5, 0xAD):
            maxlen = self.unpack('H')
            if kind not in (0xA5, 0xAD):
                self.take(5)
            if maxlen == 0xFFFF:
                raw = self.plp()
            else:
                size = self.unpack('H')
                raw = None if size == 0xFFFF else self.take(size)
            if raw is None or kind in (0xA5, 0xAD):
                return raw
            return raw.decode('utf-16-le' if kind in (0xE7, 0xEF) else 'cp1252')
        raise ValueError('parameter type 0x%02X is not handled' % kind)


def column(values):
    """TYPE_INFO for a result column and the encoder of its values."""
    kinds = set(type(v) for v in values if v is not None)
    if not kinds or kinds & {str, bytes} or (datetime.datetime in kinds and len(kinds) > 1):
        wide = any(len(str(v)) > 4000 for v in values if v is not None)
        if wide:
            info = b'\xe7\xff\xff' + COLLATION
            def encode(v):
                data = str(v).encode('utf-16-le')
                return struct.pack('<Q', 0xFFFFFFFFFFFFFFFF) if v is None else \
                    struct.pack('<QI', len(data), len(data)) + data + b'\0\0\0\0'
        else:
            info = b'\xe7\x40\x1f' + COLLATION
            def encode(v):
                data = str(v).encode('utf-16-le') if not isinstance(v, datetime.datetime) else \
                    v.strftime('%Y-%m-%d %H:%M:%S').encode('utf-16-le')
                return b'\xff\xff' if v is None else struct.pack('<H', len(data)) + data
        return info, encode
    if kinds == {bool}:
        return b'\x68\x01', lambda v: b'\0' if v is None else b'\x01' + bytes([v])
    if float in kinds:
        return b'\x6d\x08', lambda v: b'\0' if v is None else b'\x08' + struct.pack('<d', v)
    if datetime.datetime in kinds:
        def encode(v):
            if v is None:
                return b'\0'
            delta = v - EPOCH
            return b'\x08' + struct.pack('<iI', delta.days, round((delta.seconds + delta.microseconds / 1e6) * 300))
        return b'\x6f\x08', encode
    size = 4 if all(-2 ** 31 <= v < 2 ** 31 for v in values if v is not None) else 8
    return bytes([0x26, size]), lambda v: b'\0' if v is None else bytes([size]) + int(v).to_bytes(size, 'little', signed=True)


def result(names, rows):
    columns = [column([row[i] for row in rows]) for i in range(len(names))]
    out = bytearray(b'\x81' + struct.pack('<H', len(names)))
    for name, (info, _) in zip(names, columns):
        out += struct.pack('<IH', 0, 1) + info + b_varchar(name)
    for row in rows:
        out += b'\xd1' + b''.join(encode(v) for v, (_, encode) in zip(row, columns))
    return bytes(out)


class Connection(socketserver.BaseRequestHandler):
    def handle(self):
        self.size, self.database = 4096, None
        while True:
            message = self.receive()
            if message is None:
                return
            kind, data = message
            handler = {18: self.prelogin, 16: self.login, 1: self.batch, 3: self.rpc, 14: self.transaction,
                       6: lambda d: done(DONE, 0x20)}.get(kind)
            self.send(handler(data) if handler else error('packet type %d is not handled' % kind) + done(DONE, ERROR))

    def receive(self):
        kind, data = None, b''
        while True:
            header = self.exactly(8)
            if header is None:
                return None
            kind = header[0]
            data += self.exactly(struct.unpack('>H', header[2:4])[0] - 8)
            if header[1] & 1:
                return kind, data

    def exactly(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload):
        step, packet = self.size - 8, 1
        for start in range(0, max(len(payload), 1), step):
            chunk = payload[start:start + step]
            last = start + step >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', 4, 1 if last else 0, len(chunk) + 8, 0, packet % 256, 0) + chunk)
            packet += 1

    def prelogin(self, data):
        options = [(0, bytes([11, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
        offset, head, body = 5 * len(options) + 1, b'', b''
        for number, value in options:
            head += struct.pack('>BHH', number, offset + len(body), len(value))
            body += value
        return head + b'\xff' + body

    def login(self, data):
        self.size = struct.unpack('<I', data[8:12])[0] or 4096
        offset, length = struct.unpack('<HH', data[68:72])
        name = data[offset:offset + length * 2].decode('utf-16-le') or 'master'
        path = os.path.join(self.server.data, name + '.db')
        if not os.path.exists(path):
            return error('Cannot open database "%s" requested by the login.' % name, 4060) + done(DONE, ERROR)
        self.database = Database(path)
        return (token(0xE3, b'\x01' + b_varchar(name) + b_varchar('master'))
                + token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
                + token(0xE3, b'\x04' + b_varchar(str(self.size)) + b_varchar(str(self.size)))
                + token(0xAD, b'\x01\x74\x00\x00\x04' + b_varchar('Microsoft SQL Server') + bytes([11, 0, 0, 0]))
                + done(DONE, 0))

    @staticmethod
    def skip_headers(data):
        return struct.unpack('<I', data[:4])[0]

    def answer(self, results, rpc):
        """Tokens for each statement's result; an RPC's end with a return status and DONEPROC."""
        parts = []
        try:
            for names, rows in results:
                parts.append((b'', rows) if names is None else (result(names, rows), len(rows)))
        except (sqlite3.Error, ValueError) as e:
            return b''.join(p + done(DONEINPROC if rpc else DONE, MORE | COUNT, n) for p, n in parts) + \
                error(str(e)) + done(DONEPROC if rpc else DONE, ERROR)
        if rpc:
            return b''.join(p + done(DONEINPROC, MORE | COUNT, n) for p, n in parts) + b'\x79\0\0\0\0' + done(DONEPROC, 0)
        parts = parts or [(b'', 0)]
        return b''.join(p + done(DONE, (MORE if i < len(parts) - 1 else 0) | COUNT, n) for i, (p, n) in enumerate(parts))

    def batch(self, data):
        sql = data[self.skip_headers(data):].decode('utf-16-le')
        return self.answer(self.database.run(sql), False)

    def rpc(self, data):
        reader = Reader(data, self.skip_headers(data))
        size = reader.unpack('H')
        name = PROC_IDS.get(reader.unpack('H'), '?') if size == 0xFFFF else reader.take(size * 2).decode('utf-16-le')
        reader.take(2)
        params = []
        try:
            while reader.pos < len(data):
                param = reader.b_varchar()
                reader.take(1)
                params.append((param.lstrip('@'), reader.value()))
        except ValueError as e:
            return error(str(e)) + done(DONEPROC, ERROR)
        if name.lower() == 'sp_executesql':
            results = self.database.run(params[0][1], dict(params[2:]))
        else:
            try:
                results = self.database.procedure(name, dict(params))
            except sqlite3.Error as e:
                return error(str(e), 2812) + done(DONEPROC, ERROR)
        return self.answer(results, True)

    def transaction(self, data):
        request = struct.unpack('<H', data[self.skip_headers(data):][:2])[0]
        descriptor = b'\x08' + b'\x01' * 8
        if request == 5:
            self.database.db.execute('BEGIN')
            change = b'\x08' + descriptor + b'\x00'
        else:
            self.database.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
            change = (b'\x09' if request == 7 else b'\x0a') + b'\x00' + descriptor
        return token(0xE3, change) + done(DONE, 0)


def create(data, schema, seed):
    """Makes each database of the schema folder that the data folder lacks."""
    os.makedirs(data, exist_ok=True)
    for script in sorted(glob.glob(os.path.join(schema, '*.sql'))):
        name = os.path.splitext(os.path.basename(script))[0]
        path = os.path.join(data, name + '.db')
        if os.path.exists(path):
            continue
        database = Database(path)
        for source in [script] + ([os.path.join(seed, name + '.sql')] if seed else []):
            if os.path.exists(source):
                with open(source, encoding='utf-8-sig') as f:
                    for batch in re.split(r'^\s*GO\s*$', f.read(), flags=re.I | re.M):
                        if batch.strip():
                            list(database.run(batch))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, default=14333)
    parser.add_argument('--data', required=True)
    parser.add_argument('--schema', required=True)
    parser.add_argument('--seed')
    args = parser.parse_args()
    create(args.data, args.schema, args.seed)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', args.port), Connection)
    server.data = args.data
    print('SQL Server stand-in on 127.0.0.1,%d, data in %s' % (args.port, args.data), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
