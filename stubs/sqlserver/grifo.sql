-- Tables of the station's sales documents for the SQL Server stand-in (server.py), with one
-- month of sample data: March 2016, sales on every day at the three points of sale.
CREATE TABLE punto_venta (salespoint TEXT PRIMARY KEY, orden INTEGER NOT NULL);

CREATE TABLE cliente (
    ruc TEXT PRIMARY KEY,
    tipo TEXT NOT NULL,            -- 'J' company, 'N' natural person (RUC starting with 10)
    razon_social TEXT NOT NULL
);

CREATE TABLE tarjeta (cuenta TEXT PRIMARY KEY, nombre TEXT NOT NULL, ruc TEXT NOT NULL);

CREATE TABLE documento (
    id INTEGER PRIMARY KEY,
    salespoint TEXT NOT NULL REFERENCES punto_venta,
    tipo_doc TEXT NOT NULL,        -- 'BV' ticket (boleta), 'FT' invoice (factura)
    numero TEXT NOT NULL,
    fecha TEXT NOT NULL,           -- 'YYYY-MM-DD'
    ruc TEXT REFERENCES cliente,   -- invoices only
    total REAL NOT NULL,           -- IGV included (18 %)
    cuenta_tarjeta TEXT REFERENCES tarjeta, -- NULL when paid in cash
    anulado INTEGER NOT NULL DEFAULT 0
);

-- The fixed-width fields that the station leaves blank, padded to their width.
CREATE VIEW blancos AS SELECT
    printf('%-6s', '') AS CC, ' ' AS FE, ' ' AS PRE,
    printf('%-20s', '') AS RNUMERO, '  ' AS RTDOC, printf('%-8s', '') AS RFECHA,
    printf('%-20s', '') AS SNUMERO, printf('%-8s', '') AS SFECHA,
    printf('%-20s', '') AS APE1, printf('%-20s', '') AS APE2, printf('%-20s', '') AS NOMBRE,
    printf('%-20s', '') AS RNUMDES, printf('%-5s', '') AS RCODTASA, ' ' AS RINDRET,
    printf('%-15s', '') AS RMONTO, printf('%-15s', '') AS RIGV;

INSERT INTO punto_venta VALUES ('PTOVTA01', 1), ('PTOVTA02', 2), ('PTOVTA03', 3);

INSERT INTO cliente VALUES
    ('20512345671', 'J', 'TRANSPORTES EL SOL S.A.C.'),
    ('20601234568', 'J', 'DISTRIBUIDORA ANDINA E.I.R.L.'),
    ('10412345678', 'N', 'JUAN QUISPE MAMANI');

INSERT INTO tarjeta VALUES ('1041101', 'VISA', '20100000011'), ('1041102', 'MASTERCARD', '20100000022');

-- Four tickets a day at each point of sale; every third one is paid by card.
WITH RECURSIVE dia(d) AS (SELECT 1 UNION ALL SELECT d + 1 FROM dia WHERE d < 31),
    n(k) AS (SELECT 1 UNION ALL SELECT k + 1 FROM n WHERE k < 4)
INSERT INTO documento (salespoint, tipo_doc, numero, fecha, total, cuenta_tarjeta)
SELECT salespoint, 'BV', printf('%08d', (d - 1) * 4 + k), printf('2016-03-%02d', d),
    20 + (d * 7 + k * 13 + orden * 5) % 90 + 0.5 * k,
    CASE (d + k + orden) % 3 WHEN 0 THEN CASE k % 2 WHEN 0 THEN '1041101' ELSE '1041102' END END
FROM dia, n, punto_venta;

INSERT INTO documento (salespoint, tipo_doc, numero, fecha, ruc, total, cuenta_tarjeta, anulado) VALUES
    ('PTOVTA01', 'FT', 'F001-00000100', '2016-02-29', '20512345671', 200.00, NULL, 0),
    ('PTOVTA01', 'FT', 'F001-00000101', '2016-03-01', '20512345671', 250.00, NULL, 0),
    ('PTOVTA02', 'FT', 'F003-00000051', '2016-03-03', '20601234568', 180.50, '1041101', 0),
    ('PTOVTA01', 'FT', 'F001-00000102', '2016-03-05', '20601234568', 120.00, NULL, 1),
    ('PTOVTA03', 'FT', 'F005-00000021', '2016-03-10', '10412345678', 95.40, NULL, 0),
    ('PTOVTA01', 'FT', 'F001-00000103', '2016-03-15', '20512345671', 310.00, NULL, 0),
    ('PTOVTA02', 'FT', 'F003-00000052', '2016-03-31', '20512345671', 145.00, '1041102', 0);
