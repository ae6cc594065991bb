-- INFRA_ELEVAGE : les métadonnées MajIC de l'infocentre (la table des jobs est celle de l'API back-end, créée avec la base).

-- MajIC : un programme a des éléments dans un ordre, un élément a des tables, une table a des instructions SQL dans un ordre.
CREATE SCHEMA progs;
CREATE TABLE progs.MAJIC_PROGRAMMES (
	IdProgramme varchar(50) PRIMARY KEY,
	Libelle varchar(250) NOT NULL
);
CREATE TABLE progs.MAJIC_ELEMENTS (
	IdElement int PRIMARY KEY,
	Libelle varchar(250) NOT NULL,
	DtMaj timestamp NULL,
	NbEnr bigint NULL,
	TpsExec int NULL
);
CREATE TABLE progs.MAJIC_PROGRAMMES_ELEMENTS (
	IdProgramme varchar(50) NOT NULL REFERENCES progs.MAJIC_PROGRAMMES,
	IdElement int NOT NULL REFERENCES progs.MAJIC_ELEMENTS,
	Ordre int NOT NULL,
	PRIMARY KEY (IdProgramme, IdElement)
);
CREATE TABLE progs.MAJIC_TABLES (
	IdTable int PRIMARY KEY,
	IdElement int NOT NULL REFERENCES progs.MAJIC_ELEMENTS,
	Nom varchar(250) NOT NULL,
	DtMaj timestamp NULL,
	NbEnr bigint NULL,
	TpsExec int NULL
);
CREATE TABLE progs.MAJIC_INSTRUCTIONSQL (
	CdTable int NOT NULL REFERENCES progs.MAJIC_TABLES,
	Ordre int NOT NULL,
	InstructionSql text NOT NULL,
	DtMaj timestamp NULL,
	NbEnr bigint NULL,
	TpsExec int NULL,
	PRIMARY KEY (CdTable, Ordre)
);
