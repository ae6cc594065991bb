-- INFRA_ELEVAGE : les jobs du JobRunner et les métadonnées MajIC de l'infocentre.

-- Les jobs (IJobsRepository) : une colonne par membre de Job.
CREATE SCHEMA process;
CREATE TABLE process.JOBS (
	Id uuid PRIMARY KEY,
	JobTypeId int NOT NULL,
	UserCreation uuid NOT NULL,
	DtCreation timestamptz NOT NULL,
	LogLevel int NOT NULL,
	Options varchar(4000) NULL,
	MailIfSuccess varchar(250) NULL,
	MailIfFailure varchar(250) NULL,
	RunnerId uuid NULL,
	StartTime timestamptz NULL,
	EndTime timestamptz NULL,
	ResultCode int NULL,
	ResultMessage text NULL
);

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
