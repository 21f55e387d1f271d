-- Stand-in for the HANI SQL Server database: the tables and columns TestHANI reads,
-- the sample host once and CATSMUC0815 twice.
CREATE DATABASE IF NOT EXISTS terequestP250;
CREATE USER IF NOT EXISTS 'terequest'@'127.0.0.1' IDENTIFIED BY '<db-password>';
CREATE USER IF NOT EXISTS 'terequest'@'localhost' IDENTIFIED BY '<db-password>';
GRANT SELECT ON terequestP250.* TO 'terequest'@'127.0.0.1';
GRANT SELECT ON terequestP250.* TO 'terequest'@'localhost';
USE terequestP250;

CREATE TABLE HANI_STATUS (
  STATUS_ID INT PRIMARY KEY,
  STATUS_TXT VARCHAR(40) NOT NULL
);
INSERT INTO HANI_STATUS VALUES (1, 'in Betrieb'), (2, 'im Lager'), (9, 'ausgesondert');

CREATE TABLE T_HANI_DATA (
  INVENTARNR VARCHAR(20) PRIMARY KEY,
  HERSTELLER VARCHAR(40), TYP VARCHAR(40), MODELL VARCHAR(40), BEZEICHNUNG VARCHAR(80),
  SERIENNR VARCHAR(40), STATUS INT, KATEGORIE VARCHAR(40), UNTERKATEG VARCHAR(40),
  WERKS_KZ VARCHAR(10), GEBAEUDE VARCHAR(20), RAUM VARCHAR(20), NUTZERNAME VARCHAR(60),
  ABTEILUNG VARCHAR(40), INST_DATUM DATE, NETZBEGR1 VARCHAR(40), NETZBEGR2 VARCHAR(40),
  SERVICEKG VARCHAR(40), LAST_IMPORT DATETIME
);
INSERT INTO T_HANI_DATA VALUES
  ('INV-004711', 'Fujitsu', 'PC', 'ESPRIMO P958', 'Besprechungsraum-PC', 'YM5K012345', 1, 'Arbeitsplatz', 'Desktop',
   'MU', 'B12', '2.041', 'Mustermann, Max', 'IT-Service', '2024-03-18', 'CATSMUC4711', '00:19:99:AB:47:11', 'CAT Desktop', '2026-12-09 02:00:00'),
  ('INV-000815', 'Fujitsu', 'PC', 'ESPRIMO P957', 'Arbeitsplatz-PC', 'YM4J000815', 1, 'Arbeitsplatz', 'Desktop',
   'MU', 'B12', '1.015', 'Schmidt, Erika', 'Einkauf', '2021-06-01', 'CATSMUC0815', '00:19:99:AB:08:15', 'CAT Desktop', '2026-12-09 02:00:00'),
  ('INV-000816', 'Fujitsu', 'PC', 'ESPRIMO P957', 'Arbeitsplatz-PC', 'YM4J000816', 9, 'Arbeitsplatz', 'Desktop',
   'MU', 'B12', '1.015', 'Schmidt, Erika', 'Einkauf', '2019-02-11', 'CATSMUC0815', '00:19:99:AB:08:16', 'CAT Desktop', '2026-12-09 02:00:00');
