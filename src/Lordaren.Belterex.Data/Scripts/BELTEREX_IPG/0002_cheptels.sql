-- BELTEREX_IPG : les cheptels (numéro sans « FR », comme les numéros de détenteur d'OCTAGRI), et quelques cheptels d'exemple.
CREATE TABLE belterex.CHEPTEL (NuCheptel varchar(12) PRIMARY KEY, Departement varchar(3) NOT NULL, Actif int NOT NULL);
INSERT INTO belterex.CHEPTEL (NuCheptel, Departement, Actif) VALUES ('067001001', '67', 1), ('067001002', '67', 1),
	('067001003', '67', 1), ('067001004', '67', 0), ('068001001', '68', 1);
