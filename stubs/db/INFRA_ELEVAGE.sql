-- Tient lieu de la table des jobs de l'API back-end de Lordaren, créée avec la base INFRA_ELEVAGE :
-- le stand-in de l'API y garde ses jobs et le JobsRepository du JobRunner la lit.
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
