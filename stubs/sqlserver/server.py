#!/usr/bin/env python3
"""Stand-in for the filling station's SQL Server, which does not run here.

Listens on 127.0.0.1 (port from the first argument, 1433 when none) and speaks enough TDS 7.4
for System.Data.SqlClient to log in and call the report's stored procedures. Each procedure runs
its query on a SQLite database built at start from grifo.sql beside this file. The procedures
named in the environment variable GRIFO_FALLA (comma-separated) answer as if missing, so that one
report query can be made to fail.
"""
import os
import socketserver
import sqlite3
import struct
import sys
import threading

RANGO = "d.fecha BETWEEN replace(@DESDE, '/', '-') AND replace(@HASTA, '/', '-')"
NETO = "round(d.total / 1.18, 2)"

PROCEDIMIENTOS = {
    # Tickets summed per point of sale and day; FECHA 'dd/MM/yyyy'.
    "List_TotalBoletasxPtoVtaEfectivo": f"""
        SELECT d.salespoint AS SALESPOINT, '05' AS T, strftime('%d/%m/%Y', d.fecha) AS FECHA,
            round(sum(d.total), 2) AS DEBE, round(sum(d.total) - sum({NETO}), 2) AS IGV,
            round(sum({NETO}), 2) AS NETO, 'MN' AS MONEDA, 0.0 AS TC, 'BV' AS DOC,
            min(d.numero) || '-' || max(d.numero) AS NUMERO,
            strftime('%d/%m/%Y', d.fecha) AS FECHAD, strftime('%d/%m/%Y', d.fecha) AS FECHAV,
            printf('%-15s', '00000000') AS CODIGO, printf('%-15s', '') AS RUC, '   ' AS MPAGO,
            'VENTA DEL DIA' AS GLOSA, 'N' AS TIPO, 'CLIENTES VARIOS' AS RS, '0' AS TDOCI, b.*
        FROM documento d, blancos b
        WHERE d.tipo_doc = 'BV' AND {RANGO}
        GROUP BY d.salespoint, d.fecha ORDER BY d.fecha, d.salespoint""",
    # One row per invoice; an annulled one carries the RUC '00000000000'.
    "List_FacturasxPtoVtaEfectivo": f"""
        SELECT d.salespoint AS SALESPOINT, '05' AS T, replace(d.fecha, '-', '/') AS FECHA,
            d.total AS DEBE, round(d.total - {NETO}, 2) AS IGV, {NETO} AS NETO,
            'MN' AS MONEDA, 0.0 AS TC, 'FT' AS DOC, d.numero AS NUMERO,
            replace(d.fecha, '-', '/') AS FECHAD, replace(d.fecha, '-', '/') AS FECHAV,
            CASE d.anulado WHEN 1 THEN '00000000000' ELSE d.ruc END AS CODIGO,
            CASE d.anulado WHEN 1 THEN '00000000000' ELSE d.ruc END AS RUC, '   ' AS MPAGO,
            'VENTA' AS GLOSA, c.tipo AS TIPO, c.razon_social AS RS, '6' AS TDOCI, b.*
        FROM documento d JOIN cliente c ON c.ruc = d.ruc, blancos b
        WHERE d.tipo_doc = 'FT' AND {RANGO}
        ORDER BY d.fecha, d.numero""",
    # The day's cash: one row per day, in date order.
    "List_Cob1": f"""
        SELECT '01' AS T, replace(d.fecha, '-', '/') AS FECHA,
            round(sum(CASE WHEN d.cuenta_tarjeta IS NULL THEN d.total ELSE 0 END), 2) AS DEBE,
            'MN' AS MONEDA, 0.0 AS TC, 'VR' AS DOC,
            replace(d.fecha, '-', '/') AS FECHAD, replace(d.fecha, '-', '/') AS FECHAV,
            '008' AS MPAGO, 'COBRANZA DEL DIA' AS GLOSA, ' ' AS TIPO, 'CAJA' AS RS, ' ' AS TDOCI, b.*
        FROM documento d, blancos b
        WHERE d.anulado = 0 AND {RANGO}
        GROUP BY d.fecha ORDER BY d.fecha""",
    # Card payments summed per day and card account; FECHA 'yyyy/MM/dd'.
    "List_Cob2_Tarjeta": f"""
        SELECT '01' AS T, replace(d.fecha, '-', '/') AS FECHA, t.cuenta AS CUENTA,
            round(sum(d.total), 2) AS DEBE, 'MN' AS MONEDA, 0.0 AS TC, 'VR' AS DOC,
            t.nombre AS NUMERO, replace(d.fecha, '-', '/') AS FECHAD,
            replace(d.fecha, '-', '/') AS FECHAV, t.ruc AS CODIGO, t.ruc AS RUC, '005' AS MPAGO,
            'COBRANZA CON TARJETA ' || t.nombre AS GLOSA, 'J' AS TIPO, t.nombre AS RS,
            '6' AS TDOCI, b.*
        FROM documento d JOIN tarjeta t ON t.cuenta = d.cuenta_tarjeta, blancos b
        WHERE d.anulado = 0 AND {RANGO}
        GROUP BY d.fecha, t.cuenta ORDER BY d.fecha, t.cuenta""",
    # Every sales document of the range, for the detailed register.
    "List_RegistroVentas": f"""
        SELECT replace(d.fecha, '-', '/') AS FECHA, d.salespoint AS SALESPOINT, d.tipo_doc AS DOC,
            d.numero AS NUMERO, coalesce(d.ruc, '') AS RUC,
            coalesce(c.razon_social, 'CLIENTES VARIOS') AS RS, {NETO} AS NETO,
            round(d.total - {NETO}, 2) AS IGV, d.total AS TOTAL,
            coalesce(t.nombre, 'EFECTIVO') AS PAGO, d.anulado AS ANULADO
        FROM documento d LEFT JOIN cliente c ON c.ruc = d.ruc
            LEFT JOIN tarjeta t ON t.cuenta = d.cuenta_tarjeta
        WHERE {RANGO}
        ORDER BY d.fecha, d.salespoint, d.numero""",
}

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
NVARCHAR, INTN, FLTN = 0xE7, 0x26, 0x6D


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(kind, status, curcmd, rows=0):
    return bytes([kind]) + struct.pack("<HHQ", status, curcmd, rows)


def error(number, message, procedure=""):
    body = struct.pack("<iBB", number, 1, 16) + struct.pack("<H", len(message))
    body += message.encode("utf-16-le") + b_varchar("GRIFO") + b_varchar(procedure) + struct.pack("<i", 1)
    return token(0xAA, body)


def prelogin():
    # VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS = off.
    options = [(0x00, bytes([11, 0, 0, 0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
    offset, head, data = 5 * len(options) + 1, b"", b""
    for kind, value in options:
        head += struct.pack(">BHH", kind, offset + len(data), len(value))
        data += value
    return head + b"\xFF" + data


def read_nvarchar(data, pos):
    """Reads one NVARCHAR RPC parameter (TYPE_INFO and value); returns (value, next position)."""
    if data[pos] != NVARCHAR:
        raise ValueError("parameter type 0x%02X not handled" % data[pos])
    length, = struct.unpack_from("<H", data, pos + 8)  # after type, max length and collation
    pos += 10
    if length == 0xFFFF:
        return None, pos
    return data[pos:pos + length].decode("utf-16-le"), pos + length


def read_rpc(data):
    pos, = struct.unpack_from("<I", data, 0)  # skip ALL_HEADERS
    length, = struct.unpack_from("<H", data, pos)
    pos += 2
    if length == 0xFFFF:
        return "#%d" % struct.unpack_from("<H", data, pos)[0], {}
    name = data[pos:pos + 2 * length].decode("utf-16-le")
    pos += 2 * length + 2
    params = {}
    while pos < len(data) and data[pos] not in (0x80, 0xFF):
        length = data[pos]
        pname = data[pos + 1:pos + 1 + 2 * length].decode("utf-16-le")
        params[pname.lstrip("@")], pos = read_nvarchar(data, pos + 2 + 2 * length)
    return name, params


def result_set(columns, rows):
    kinds = []
    for i in range(len(columns)):
        sample = next((r[i] for r in rows if r[i] is not None), "")
        kinds.append(INTN if isinstance(sample, int) else FLTN if isinstance(sample, float) else NVARCHAR)
    meta = struct.pack("<H", len(columns))
    for name, kind in zip(columns, kinds):
        meta += struct.pack("<IH", 0, 0x0001) + bytes([kind])
        meta += struct.pack("<H", 8000) + COLLATION if kind == NVARCHAR else bytes([8])
        meta += b_varchar(name)
    out = [b"\x81" + meta]
    for row in rows:
        values = [b"\xD1"]
        for value, kind in zip(row, kinds):
            if kind == NVARCHAR:
                raw = None if value is None else str(value).encode("utf-16-le")
                values.append(b"\xFF\xFF" if raw is None else struct.pack("<H", len(raw)) + raw)
            elif value is None:
                values.append(b"\x00")
            else:
                values.append(b"\x08" + (struct.pack("<q", value) if kind == INTN else struct.pack("<d", value)))
        out.append(b"".join(values))
    return b"".join(out)


class Conexion(socketserver.BaseRequestHandler):
    def read_exact(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def read_message(self):
        kind, data, status = None, b"", 0
        while not status & 0x01:
            kind, status, length = struct.unpack(">BBH", self.read_exact(8)[:4])
            data += self.read_exact(length - 8)
        return kind, data

    def send(self, payload):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        self.packet_size = 4096
        try:
            while True:
                kind, data = self.read_message()
                if kind == 0x12:
                    self.send(prelogin())
                elif kind == 0x10:
                    self.login(data)
                elif kind == 0x03:
                    self.rpc(data)
                else:
                    self.send(error(40000, "Only stored procedure calls are served.") + done(0xFD, 0x0002, 0))
        except (EOFError, ConnectionError):
            pass

    def login(self, data):
        requested, = struct.unpack_from("<I", data, 8)
        old, self.packet_size = self.packet_size, requested or 4096
        ack = b"\x01" + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("GRIFO") + bytes([11, 0, 0, 0])
        self.send(token(0xE3, b"\x01" + b_varchar("GRIFO") + b_varchar("master"))
                  + token(0xE3, b"\x07\x05" + COLLATION + b"\x00")
                  + token(0xAD, ack)
                  + token(0xE3, b"\x04" + b_varchar(str(self.packet_size)) + b_varchar(str(old)))
                  + done(0xFD, 0, 0))

    def rpc(self, data):
        name, params = read_rpc(data)
        sql = None if name in os.environ.get("GRIFO_FALLA", "").split(",") else PROCEDIMIENTOS.get(name)
        if sql is None:
            self.send(error(2812, "Could not find stored procedure '%s'." % name, name) + done(0xFE, 0x0002, 0xE0))
            return
        with self.server.lock:
            cursor = self.server.db.execute(sql, params)
            rows = cursor.fetchall()
        columns = [c[0] for c in cursor.description]
        self.send(result_set(columns, rows) + done(0xFF, 0x0010, 0xC1, len(rows))
                  + b"\x79" + struct.pack("<i", 0) + done(0xFE, 0, 0xE0))


class Servidor(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 1433
    db = sqlite3.connect(":memory:", check_same_thread=False)
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "grifo.sql"), encoding="utf-8") as f:
        db.executescript(f.read())
    server = Servidor(("127.0.0.1", port), Conexion)
    server.db, server.lock = db, threading.Lock()
    print("SQL Server stand-in listening on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
