-- Tient lieu de la base INTER_SERVICES de la V5 (SQL Server, hors de ce programme) : les tables que la
-- synchronisation V6 → V5 écrit et la procédure qui recalcule l'identifiant technique des tarifs.
CREATE SCHEMA octave;
CREATE SCHEMA dbo;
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
-- L'identifiant technique des tarifs de la comptabilité, pour ceux qui commencent à partir de son passage à OCTAGRI.
CREATE PROCEDURE dbo.sp_Refresh_TARIF_IdentifiantTechnique(CdComptabilite varchar, DtDebOctave timestamp) LANGUAGE sql AS $$
UPDATE octave.TARIF_PRODUIT SET IdentifiantTechnique = CdComptabilite || '-' || CdProduit WHERE CdComptabilite = $1 AND DtDebut >= $2;
$$;
