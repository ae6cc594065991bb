-- INTER_SERVICES : les tables OCTAGRI et les tiers que la synchronisation V6 → V5 (job 501) recopie dans la V5.
CREATE TABLE octave.ACTOR (Id int, Valeur varchar(50));
CREATE TABLE octave.ADRESSE (Id int, Valeur varchar(50));
CREATE TABLE octave.BAF (Id int, Valeur varchar(50));
CREATE TABLE octave.ENTERPRISE (Id int, Valeur varchar(50));
CREATE TABLE octave.LIEUGEOGRAPHIQUE (Id int, Valeur varchar(50));
CREATE TABLE octave.LOCATION (Id int, Valeur varchar(50));
CREATE TABLE octave.OPPORTUNITY (Id int, Valeur varchar(50));
CREATE TABLE octave.PRODUCT (Id int, Valeur varchar(50));
CREATE TABLE octave.TARIF_PRODUIT (Id int, CdComptabilite varchar(3), CdProduit varchar(20), DtDebut date, IdentifiantTechnique varchar(30));
CREATE TABLE octave.SUIVI_MAJ (Id int, Valeur varchar(50));
CREATE TABLE dbo.TIERS (Id int, Valeur varchar(50));
