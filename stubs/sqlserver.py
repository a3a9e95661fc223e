#!/usr/bin/env python3
"""Stand-in for SQL Server, for SyncEmployeeData: it speaks enough TDS to System.Data.SqlClient on
127.0.0.1 to log in, call the stored procedures of src/Database.sql and run SQL batches, and keeps
the data in a SQLite file.   python3 stubs/sqlserver.py <sqlite file> [port]"""
import datetime, os, re, socketserver, sqlite3, struct, sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
EPOCH = datetime.datetime(1900, 1, 1)


def b_varchar(text):
    data = text.encode('utf-16-le')
    return bytes([len(data) // 2]) + data


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(kind, status, count=0):
    return struct.pack('<BHHQ', kind, status, 0, count)


def error(message, procedure=''):
    text = message.encode('utf-16-le')
    return token(0xAA, struct.pack('<iBBH', 50000, 1, 16, len(text) // 2) + text
                 + b_varchar('sqlserver.py') + b_varchar(procedure) + struct.pack('<i', 1))


def statements(sql):
    part = ''
    for piece in sql.split(';'):
        part += piece + ';'
        if sqlite3.complete_statement(part):
            if part.strip(' \t\r\n;'):
                yield part
            part = ''


def run(db, sql, params):
    """Each statement's rows as one result set, every column NVARCHAR(4000)."""
    out = b''
    for statement in statements(sql):
        cursor = db.execute(statement, params)
        count = max(cursor.rowcount, 0)
        if cursor.description:
            out += b'\x81' + struct.pack('<H', len(cursor.description))
            for column in cursor.description:
                out += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + b_varchar(column[0])
            rows = cursor.fetchall()
            for row in rows:
                out += b'\xd1'
                for value in row:
                    data = b'' if value is None else str(value).encode('utf-16-le')
                    out += (b'\xff\xff' if value is None else struct.pack('<H', len(data))) + data
            count = len(rows)
        out += done(0xFF, 0x10, count)
    return out


def parameters(data, pos):
    """The RPC parameters from pos on: NVARCHAR as text, DATETIME as 'yyyy-MM-dd HH:mm:ss.fff', INT."""
    params = {}
    while pos < len(data):
        length = data[pos]
        name = data[pos + 1:pos + 1 + 2 * length].decode('utf-16-le').lstrip('@')
        kind = data[pos + 2 + 2 * length]
        pos += 3 + 2 * length
        if kind == 0xE7:
            max_length = struct.unpack_from('<H', data, pos)[0]
            pos += 7
            if max_length == 0xFFFF:
                total = struct.unpack_from('<Q', data, pos)[0]
                pos += 8
                value = None if total == 0xFFFFFFFFFFFFFFFF else b''
                while value is not None:
                    size = struct.unpack_from('<I', data, pos)[0]
                    value += data[pos + 4:pos + 4 + size]
                    pos += 4 + size
                    if not size:
                        break
            else:
                size = struct.unpack_from('<H', data, pos)[0]
                value = None if size == 0xFFFF else data[pos + 2:pos + 2 + size]
                pos += 2 + (0 if value is None else size)
            value = None if value is None else value.decode('utf-16-le')
        else:
            size = data[pos + 1]
            raw = data[pos + 2:pos + 2 + size]
            pos += 2 + size
            if not size:
                value = None
            elif kind == 0x6F:
                days, ticks = struct.unpack('<iI', raw)
                moment = EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
                value = moment.strftime('%Y-%m-%d %H:%M:%S.%f')[:-3]
            else:
                value = int.from_bytes(raw, 'little', signed=True)
        params[name] = value
    return params


class Connection(socketserver.StreamRequestHandler):
    def send(self, data):
        for start in range(0, len(data), 4088):
            part = data[start:start + 4088]
            last = 1 if start + 4088 >= len(data) else 0
            self.wfile.write(struct.pack('>BBHHBB', 0x04, last, len(part) + 8, 0, 1, 0) + part)
        self.wfile.flush()

    def receive(self):
        kind, message = None, b''
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None, None
            kind, status, length = struct.unpack('>BBH', header[:4])
            message += self.rfile.read(length - 8)
            if status & 0x01:
                return kind, message

    def handle(self):
        db = sqlite3.connect(DATABASE, isolation_level=None, timeout=30)
        while True:
            kind, message = self.receive()
            if kind is None:
                break
            if kind == 0x12:
                self.send(struct.pack('>BHHBHHB', 0x00, 11, 6, 0x01, 17, 1, 0xFF)
                          + bytes([16, 0, 0, 0, 0, 0, 0x02]))
            elif kind == 0x10:
                ack = b'\x01' + bytes([0x74, 0, 0, 0x04]) + b_varchar('sqlserver.py') + bytes([16, 0, 0, 0])
                self.send(token(0xAD, ack)
                          + token(0xE3, b'\x01' + b_varchar('SyncEmployeeData') + b_varchar('master'))
                          + token(0xE3, b'\x07\x05' + COLLATION + b'\x00') + done(0xFD, 0))
            elif kind == 0x06:
                self.send(done(0xFD, 0x20))
            elif kind == 0x01:
                sql = message[struct.unpack_from('<I', message)[0]:].decode('utf-16-le')
                try:
                    self.send(run(db, sql, {}) + done(0xFD, 0))
                except sqlite3.Error as ex:
                    self.send(error(str(ex)) + done(0xFD, 0x02))
            elif kind == 0x03:
                pos = struct.unpack_from('<I', message)[0]
                length = struct.unpack_from('<H', message, pos)[0]
                name = message[pos + 2:pos + 2 + 2 * length].decode('utf-16-le')
                body = PROCEDURES.get(name.lower())
                try:
                    if body is None:
                        raise sqlite3.Error("Could not find stored procedure '%s'." % name)
                    result = run(db, body, parameters(message, pos + 4 + 2 * length))
                    self.send(result + b'\x79' + struct.pack('<i', 0) + done(0xFE, 0))
                except sqlite3.Error as ex:
                    self.send(error(str(ex), name) + done(0xFE, 0x02))
        db.close()


def load(script):
    """The procedures of the script by lower-case name, and its other batches."""
    procedures, batches = {}, []
    with open(script, encoding='utf-8') as f:
        for batch in re.split(r'^\s*GO\s*$', f.read(), flags=re.M | re.I):
            match = re.match(r'\s*CREATE\s+PROCEDURE\s+(\w+)\s+AS\b', batch, re.I)
            if match:
                procedures[match.group(1).lower()] = batch[match.end():]
            elif batch.strip():
                batches.append(batch)
    return procedures, batches


if __name__ == '__main__':
    DATABASE = sys.argv[1]
    PROCEDURES, batches = load(os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Database.sql'))
    if not os.path.exists(DATABASE) or not os.path.getsize(DATABASE):
        with sqlite3.connect(DATABASE) as db:
            for batch in batches:
                db.executescript(batch)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 1433
    socketserver.ThreadingTCPServer(('127.0.0.1', port), Connection).serve_forever()
