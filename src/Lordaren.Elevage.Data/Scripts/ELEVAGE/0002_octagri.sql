-- Rechargement OCTAGRI : les tables rechargées (colonnes : les alias des SELECT d'OctagriLoader), leurs adresses, le suivi
-- des rechargements, les tiers, les anomalies cheptels/OCTAGRI et les procédures qu'exécute le rechargement.
CREATE TABLE octagri.ACTOR (ActId varchar(16) PRIMARY KEY, ActName varchar(100), ActFstName varchar(100), ActCode varchar(100),
	ActFunction varchar(100), ActMail varchar(100), ActWinLogin varchar(100), NomPrenom varchar(201), ActCreId varchar(16),
	ActCrDt timestamp, ActModId varchar(16), ActUpD timestamp, ActNumEmployee varchar(100), ActLogin varchar(100));
CREATE TABLE octagri.ENTERPRISE (EntId varchar(16) PRIMARY KEY, EntCodeId varchar(100), EntSiren varchar(100),
	EntNumagrin varchar(100), EntNumDet varchar(100), EntCleRDO varchar(100), EntCodeInt varchar(100), EntPhone varchar(100),
	EntFax varchar(100), EntMobPrinc varchar(100), EntAdrMailPrinc varchar(100), EntCorpName varchar(100),
	EntShortCorpName varchar(100), EntFormeJur varchar(16), EntFormeJurLibelle varchar(100), EntDateCreaEnt timestamp,
	EntDateCessJur timestamp, EntDateCessEco timestamp, EntStatFiche varchar(16), EntStatFicheLibelle varchar(100), Actif int,
	EntCrDt timestamp, EntCreId varchar(16), EntUpD timestamp, EntModId varchar(16), EntCodeApe varchar(16),
	EntCodeApeLibelle varchar(100));
CREATE TABLE octagri.LOCATION (LocId varchar(16) PRIMARY KEY, LocEntId varchar(16), LocEtabId varchar(16), LocSiret varchar(100),
	LocNumagrit varchar(100), LocCodeInterne varchar(100), LocCleRDO varchar(100), LocTypeEtablissement varchar(16),
	TypeEtablissementLibelle varchar(100), LocCateg varchar(16), CategLibelle varchar(100), LocApet varchar(16),
	ApetLibelle varchar(100), LocDateCreationEtab timestamp, LocDateCessation timestamp, LocMotifCessation varchar(16),
	MotifCessationLibelle varchar(100), LocStatut varchar(16), StatutLibelle varchar(100), Actif int, LocNotes varchar(1000),
	LocNotesVal varchar(1000), LocName varchar(100), LocPhone varchar(100), LocMobile varchar(100), LocFax varchar(100),
	LocEmail varchar(100), LocCrDt timestamp, LocCreId varchar(16), LocUpd timestamp, LocModId varchar(16));
CREATE TABLE octagri.LIEUGEOGRAPHIQUE (LgId varchar(16) PRIMARY KEY, LgEntId varchar(16), LgEtaId varchar(16), LgNumId varchar(100),
	LgCodeIdentification varchar(100), LgCleRDO varchar(100), LgCodeInterne varchar(100), LgDateCreat timestamp,
	LgDateCess timestamp, LgMotCess varchar(16), MotCessLibelle varchar(100), LgNote varchar(1000), LgNotesVal varchar(1000),
	LgTypAct varchar(16), TypActLibelle varchar(100), LgStatut varchar(16), StatutLibelle varchar(100), Actif int,
	LgCrDt timestamp, LgCreId varchar(16), LgUpD timestamp, LgModId varchar(16));
CREATE TABLE octagri.LIENCODEANALYTIQUE (LaId varchar(16) PRIMARY KEY, LaProduitId varchar(16), LaChambreId varchar(16),
	LaCodeAnalytiqueId varchar(16), CodeAnalytique varchar(100), LaCreId varchar(16), LaModId varchar(16), LaCrDt timestamp,
	LaUpD timestamp);
CREATE TABLE octagri.PRODUCT (PrdId varchar(16) PRIMARY KEY, PrdName varchar(100), PrdIdentifiantTechnique varchar(100),
	PrdCodeProduit varchar(100), PrdPrice numeric(12,2), PrdInactif int, PrdDesignationCourte varchar(100),
	PrdDescriptif varchar(1000), PrdDateDebutValidite timestamp, PrdDateFinValidite timestamp, PrdDateLimite timestamp,
	PrdCodeTvaId varchar(16), CodeTvaLibelle varchar(100), PrdChampTva varchar(100), PrdChampTvaExonere varchar(100),
	PrdTypologieId varchar(16), TypologieLibelle varchar(100), PrdStatut varchar(16), StatutLibelle varchar(100),
	PrdSynchroBus int, PrdCreId varchar(16), PrdModId varchar(16), PrdCrDt timestamp, PrdUpD timestamp, PrdTheme varchar(16),
	ThemeLibelle varchar(100), PrdSousTheme varchar(16), SousThemeLibelle varchar(100), PrdCodeExterne varchar(100));
CREATE TABLE octagri.TARIF_PRODUIT (TpId varchar(16) PRIMARY KEY, TpProduit varchar(16), TpPuHt numeric(12,2),
	TpDateDebutValidite timestamp, TpDateFinValidite timestamp, TpCreId varchar(16), TpCrDt timestamp, TpModId varchar(16),
	TpUpD timestamp);
CREATE TABLE octagri.OPPORTUNITY (OppId varchar(16) PRIMARY KEY, OppTitle varchar(100), OppActId varchar(16), OppDate timestamp,
	OppDateDevis timestamp, OppCreId varchar(16), OppModId varchar(16), OppCrDt timestamp, OppUpd timestamp,
	OppNumRefCmd varchar(100), OppTechAdrFactTiersId varchar(16), OppEntPay varchar(16), OppPerPay varchar(16),
	OppPerPayeurId varchar(16), OppTiersPay varchar(16), OppEtabPay varchar(16), OppEntId varchar(16), OppEntFact varchar(16),
	OppPerId varchar(16), OppEtabBeneficiaireId varchar(16), OppLieuGeoBeneficiaireId varchar(16), OppEde varchar(100),
	OppLgNumEde varchar(100), OppStatut varchar(16), StatutLibelle varchar(100), OppPrelevement int, OppEnCours numeric(12,2),
	OppValideurId varchar(16), OppCleRdo varchar(100), OppMontantHT numeric(12,2), OppMontantTVA numeric(12,2),
	OppMontantTTC numeric(12,2), OppAvoirCommande varchar(16), AvoirCommandeLibelle varchar(100));
CREATE TABLE octagri.BAF (BfId varchar(16) PRIMARY KEY, BfCreId varchar(16), BfModId varchar(16), BfCrDt timestamp, BfUpd timestamp,
	BfCodeId varchar(100), BfNumCde varchar(100), BfDateCrBl timestamp, BfStatutId varchar(16), StatutLibelle varchar(100),
	BfMontantHT numeric(12,2) NOT NULL, BfMontantTTC numeric(12,2) NOT NULL, BfDateSaisie timestamp, BfDateMaj timestamp,
	BfMontantRecette numeric(12,2), BfMontantEncaissement numeric(12,2), BfEnCours numeric(12,2) NOT NULL, BfNumBaf varchar(100),
	BfEdeP varchar(100), BfNumRef varchar(100), BfModePmt varchar(16), ModePmtLibelle varchar(100), BfCodeTpEnt varchar(16),
	BfCodeTpPer varchar(16), BfTechIdQualiac varchar(100), BfMontantAvoir numeric(12,2));
-- TypeTable : OctagriTableType, TypeAdresse : OctagriAdresseType.
CREATE TABLE octagri.ADRESSE (OctParentId varchar(16), TypeTable int, TypeAdresse int, OctDestinataire1 varchar(100),
	OctDestinataire2 varchar(100), OctCpltAdr varchar(100), OctNumVoie varchar(100), OctRep varchar(100), OctRepLibelle varchar(100),
	OctTypeVoie varchar(100), OctTypeVoieLibelle varchar(100), OctIntituleVoie varchar(100), OctDistSpec varchar(100),
	OctCodeDepartement varchar(100), OctCP varchar(100), OctCommuneEtrangere varchar(100), OctCommune varchar(100),
	OctCommuneLibelle varchar(100), OctInsee varchar(100), OctPays varchar(100), OctPaysLibelle varchar(100), OctCedex varchar(100),
	OctCodeCedex varchar(100), OctCodeCedexLibelle varchar(100), OctAncienCodeInsee varchar(100),
	PRIMARY KEY (OctParentId, TypeTable, TypeAdresse));
-- ModeRechargement : ModeRechargementOctagri.
CREATE TABLE octagri.SUIVI_MAJ (NomTable varchar(30) PRIMARY KEY, DtMaj timestamp NOT NULL, ModeRechargement int NOT NULL,
	NbEnr int NOT NULL);
-- Les tiers : les entreprises OCTAGRI qui ont un numéro de détenteur (sans « FR »).
CREATE TABLE dbo.TIERS (EntId varchar(16) PRIMARY KEY, NumDet varchar(100) NOT NULL, Nom varchar(100), Actif int NOT NULL);
CREATE SCHEMA ipg;
-- Les anomalies cheptels/OCTAGRI ; Statut : A (à traiter), X (à ignorer).
CREATE TABLE ipg.ANO_CHEPT_OCTAGRI (NumCheptel varchar(12), CodeAnomalie varchar(20), Libelle varchar(200) NOT NULL,
	Statut char(1) NOT NULL, DtDetection timestamp NOT NULL, PRIMARY KEY (NumCheptel, CodeAnomalie));

CREATE PROCEDURE octagri.sp_PostReload_ACTOR() LANGUAGE sql AS $$
	UPDATE octagri.ACTOR SET NomPrenom = TRIM(CONCAT(ActName, ' ', ActFstName)) WHERE NomPrenom = '?';
$$;
CREATE PROCEDURE octagri.sp_PostReload_ENTERPRISE(Date1800 timestamp, TermeActif varchar) LANGUAGE sql AS $$
	UPDATE octagri.ENTERPRISE SET Actif = CASE WHEN EntStatFicheLibelle = TermeActif THEN 1 ELSE 0 END,
		EntDateCreaEnt = NULLIF(EntDateCreaEnt, Date1800), EntDateCessJur = NULLIF(EntDateCessJur, Date1800),
		EntDateCessEco = NULLIF(EntDateCessEco, Date1800);
$$;
CREATE PROCEDURE octagri.sp_PostReload_LOCATION(TermeActif varchar) LANGUAGE sql AS $$
	UPDATE octagri.LOCATION SET Actif = CASE WHEN StatutLibelle = TermeActif THEN 1 ELSE 0 END;
$$;
CREATE PROCEDURE octagri.sp_PostReload_LIEUGEOGRAPHIQUE(TermeActif varchar) LANGUAGE sql AS $$
	UPDATE octagri.LIEUGEOGRAPHIQUE SET Actif = CASE WHEN StatutLibelle = TermeActif THEN 1 ELSE 0 END;
$$;
-- Le SELECT des adresses rend une ligne par type d'adresse, même vide : les adresses vides du type de table sont retirées.
CREATE PROCEDURE octagri.sp_PostReload_ADRESSE(TypeTable int) LANGUAGE sql AS $$
	DELETE FROM octagri.ADRESSE a WHERE a.TypeTable = sp_PostReload_ADRESSE.TypeTable AND COALESCE(OctDestinataire1,
		OctDestinataire2, OctCpltAdr, OctNumVoie, OctIntituleVoie, OctDistSpec, OctCP, OctCommuneEtrangere, OctCommune, OctInsee,
		OctPays, OctCedex, OctCodeCedex) IS NULL;
$$;
CREATE PROCEDURE dbo.sp_Reload_TIERS() LANGUAGE sql AS $$
	DELETE FROM dbo.TIERS;
	INSERT INTO dbo.TIERS (EntId, NumDet, Nom, Actif)
		SELECT EntId, EntNumDet, EntCorpName, Actif FROM octagri.ENTERPRISE WHERE EntNumDet IS NOT NULL;
$$;
-- Les tarifs par comptabilité dont l'identifiant technique est à rafraîchir ne sont pas dans ELEVAGE : rien à modifier ici.
CREATE PROCEDURE octagri.sp_Refresh_TARIF_IdentifiantTechnique(CdComptabilite varchar, DtDebOctagri timestamp) LANGUAGE sql AS $$
$$;
