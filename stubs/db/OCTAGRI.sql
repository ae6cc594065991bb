-- Tient lieu de la base OCTAGRI (CRM PostgreSQL d'un autre système) : les tables et les colonnes que lisent les SELECT
-- d'OctagriLoader, et quelques lignes, dont des lignes d'autres chambres que ses filtres écartent.
CREATE TABLE refvalues (refid varchar(16) PRIMARY KEY, refte1 varchar(100), refte2 varchar(100), refte3 varchar(100));
CREATE TABLE mvaprddepartementassocieid_ (mvacolid varchar(16), mvatext varchar(16));
CREATE TABLE actor (actid varchar(16) PRIMARY KEY, actname varchar(100), actfstname varchar(100), actcode varchar(100),
	actfunction varchar(100), actmail varchar(100), actwinlogin varchar(100), actcreid varchar(16), actcrdt timestamp,
	actmodid varchar(16), actupd timestamp, actnumemployee varchar(100), actlogin varchar(100));
CREATE TABLE enterprise (entid varchar(16) PRIMARY KEY, entcodeid_ varchar(100), entsiren varchar(100), entnumagrin_ varchar(100),
	entnumdet_ varchar(100), entclerdo_ varchar(100), entcodeint_ varchar(100), entphone varchar(100), entfax varchar(100),
	entmobprinc_ varchar(100), entadrmailprinc_ varchar(100), entcorpname varchar(100), entshortcorpname_ varchar(100),
	entformejur_ varchar(16), entdatecreaent_ timestamp, entdatecessjur_ timestamp, entdatecesseco_ timestamp,
	entstatfiche_ varchar(16), entcrdt timestamp, entcreid varchar(16), entupd timestamp, entmodid varchar(16), entcodeape_ varchar(16));
CREATE TABLE location (locid varchar(16) PRIMARY KEY, locentid varchar(16), locetabid_ varchar(16), locsiren varchar(100),
	locnumagrite_ varchar(100), loccodeinterne_ varchar(100), locclerdo_ varchar(100), loctypeetablissement_ varchar(16),
	loccateg_ varchar(16), locapet_ varchar(16), locdatecreationetab_ timestamp, locdatecessation_ timestamp,
	locmotifcessation_ varchar(16), locstatfiche_ varchar(16), locnotes_ varchar(1000), locnotesval_ varchar(1000),
	locname varchar(100), locphone varchar(100), locmobile_ varchar(100), locfax varchar(100), locemail_ varchar(100),
	loccrdt timestamp, loccreid varchar(16), locupd timestamp, locmodid varchar(16));
CREATE TABLE lieugeographique_ (lg_id varchar(16) PRIMARY KEY, lg_entid varchar(16), lg_etaid varchar(16), lg_numid varchar(100),
	lg_codeidentification varchar(100), lg_clerdo varchar(100), lg_codeinterne varchar(100), lg_datecreatlg timestamp,
	lg_datecess timestamp, lg_motcess varchar(16), lg_note varchar(1000), lg_notesval_ varchar(1000), lg_typact varchar(16),
	lg_statfiche_ varchar(16), lg_crdt timestamp, lg_creid varchar(16), lg_upd timestamp, lg_modid varchar(16));
-- Les adresses : un jeu de colonnes <préfixe><champ> par type d'adresse.
DO $$
DECLARE p text; c text;
BEGIN
	FOREACH p IN ARRAY ARRAY['enterprise entadrjur', 'enterprise entadrcor', 'enterprise entadrfac', 'enterprise entadrliv',
		'location locadrjur', 'location locadrcor', 'lieugeographique_ lg_adrjur'] LOOP
		FOREACH c IN ARRAY ARRAY['destinataire1_', 'destinataire2_', 'cpltadr_', 'numvoie_', 'rep_', 'typevoie_', 'intitulevoie_',
			'distspec_', 'codedepartement_', 'cp_', 'communeetrangere_', 'commune_', 'insee_', 'pays_', 'cedex_', 'codecedex_',
			'anciencodeinsee_'] LOOP
			EXECUTE format('ALTER TABLE %s ADD COLUMN %s%s varchar(100)', split_part(p, ' ', 1), split_part(p, ' ', 2), c);
		END LOOP;
	END LOOP;
END $$;
CREATE TABLE liencodeanalytique_ (la_id varchar(16) PRIMARY KEY, la_produitid varchar(16), la_chambreid varchar(16),
	la_codeanalytiqueid varchar(16), la_creid varchar(16), la_modid varchar(16), la_crdt timestamp, la_upd timestamp);
CREATE TABLE product (prdid varchar(16) PRIMARY KEY, prdname varchar(100), prdidentifianttechnique_ varchar(100),
	prdcodeproduit_ varchar(100), prdprice numeric(12,2), prdinactif_ int, prddesignationcourte_ varchar(100),
	prddescriptif_ varchar(1000), prddatedebutvalidite_ timestamp, prddatefinvalidite_ timestamp, prddatelimite_ timestamp,
	prdcodetvaid_ varchar(16), prdchamptva_ varchar(100), prdchamptvaexonere_ varchar(100), prdtypologieid_ varchar(16),
	prdstatut_ varchar(16), prdsynchrobus_ int, prdcreid varchar(16), prdmodid varchar(16), prdcrdt timestamp, prdupd timestamp,
	prdtheme_ varchar(16), prdsoustheme_ varchar(16), prdcodeexterne_ varchar(100));
CREATE TABLE tarifproduit_ (tp_id varchar(16) PRIMARY KEY, tp_produit varchar(16), tp_pu_ht numeric(12,2),
	tp_datedebutvalidite timestamp, tp_datefinvalidite timestamp, tp_creid varchar(16), tp_crdt timestamp, tp_modid varchar(16),
	tp_upd timestamp);
CREATE TABLE opportunity (oppid varchar(16) PRIMARY KEY, opptitle varchar(100), oppactid varchar(16), oppdate timestamp,
	oppdatedevis_ timestamp, oppcreid varchar(16), oppmodid varchar(16), oppcrdt timestamp, oppupd timestamp,
	oppnumrefcmd_ varchar(100), opptechadrfactiersid_ varchar(16), oppentpay_ varchar(16), oppperpay_ varchar(16),
	oppperpayeurid_ varchar(16), opptierspay_ varchar(16), oppetabpay_ varchar(16), oppentid varchar(16), oppentfact_ varchar(16),
	oppperid varchar(16), oppetabbeneficiaireid_ varchar(16), opplieugeobeneficiaireid_ varchar(16), oppede_ varchar(100),
	opplgnumede_ varchar(100), oppstatut_ varchar(16), oppprelevement_ int, oppencours_ numeric(12,2), oppvalideurid_ varchar(16),
	oppclerdo_ varchar(100), oppmontanthorstaxe_ numeric(12,2), oppmontanttva_ numeric(12,2), oppmontantttc_ numeric(12,2),
	oppavoircommande_ varchar(16), oppdepprischarg_ varchar(16));
CREATE TABLE baf_ (bf_id varchar(16) PRIMARY KEY, bf_creid varchar(16), bf_modid varchar(16), bf_crdt timestamp, bf_upd timestamp,
	bf_codeid varchar(100), bf_numcde varchar(100), bf_datecrbl timestamp, bf_statutid varchar(16), bf_montantht numeric(12,2),
	bf_montantttc numeric(12,2), bf_datesaisie timestamp, bf_datemaj timestamp, bf_montantrecette numeric(12,2),
	bf_montantencaissement numeric(12,2), bf_encours numeric(12,2), bf_numbaf varchar(100), bf_edep varchar(100),
	bf_numref varchar(100), bf_modepmt varchar(16), bf_codetpent varchar(16), bf_codetpper varchar(16),
	bf_techidqualiac varchar(100), bf_montantavoir numeric(12,2));

-- Chambres : 003f6500019683ca (CARA), 003f65000004e7c4 (CDA 57), 003f650001984d8a (CA 52) ; 003f650000000001 est une autre.
INSERT INTO refvalues (refid, refte1, refte2) VALUES ('ACTIF', 'Actif', NULL), ('INACTIF', 'Inactif', NULL), ('RUE', 'Rue', NULL),
	('C67482', NULL, 'Strasbourg'), ('FR', 'France', NULL), ('ANA706', '706100', NULL);
INSERT INTO actor (actid, actname, actfstname, actlogin, actupd) VALUES ('ACT1', 'MULLER', 'Jean', 'jmuller', '2024-03-01 10:00'),
	('ACT2', NULL, 'Compte technique', 'tech', '2024-03-01 10:00');
INSERT INTO enterprise (entid, entnumdet_, entcorpname, entstatfiche_, entdatecreaent_, entdatecessjur_, entupd,
	entadrjurnumvoie_, entadrjurtypevoie_, entadrjurintitulevoie_, entadrjurcp_, entadrjurcommune_, entadrjurpays_,
	entadrcorintitulevoie_, entadrcorcp_, entadrcorcommune_) VALUES
	('ENT1', 'FR67001001', 'GAEC DU RIED', 'ACTIF', '2001-05-01', '1800-01-01', '2024-03-01 10:00', '1', 'RUE', 'du Rhin', '67000',
		'C67482', 'FR', 'BP 12', '67000', 'C67482'),
	('ENT2', '67001002', 'EARL DES PRES', 'INACTIF', '1800-01-01', '1800-01-01', '2024-03-01 10:00', '5', 'RUE', 'des Prés', '67100',
		'C67482', 'FR', NULL, NULL, NULL);
INSERT INTO location (locid, locentid, locname, locstatfiche_, locupd, locadrjurintitulevoie_, locadrjurcp_, locadrjurcommune_)
	VALUES ('LOC1', 'ENT1', 'Site du Ried', 'ACTIF', '2024-03-01 10:00', 'du Rhin', '67000', 'C67482');
INSERT INTO lieugeographique_ (lg_id, lg_entid, lg_numid, lg_statfiche_, lg_upd, lg_adrjurintitulevoie_, lg_adrjurcp_)
	VALUES ('LG1', 'ENT1', '67001001', 'ACTIF', '2024-03-01 10:00', 'Lieu-dit Ried', '67000');
INSERT INTO product (prdid, prdname, prdcodeproduit_, prdprice, prdupd) VALUES ('PRD1', 'Contrôle de performances', 'CP01', 120, '2024-03-01 10:00'),
	('PRD2', 'Produit d''une autre chambre', 'XX01', 50, '2024-03-01 10:00');
INSERT INTO mvaprddepartementassocieid_ VALUES ('PRD1', '003f6500019683ca'), ('PRD2', '003f650000000001');
INSERT INTO tarifproduit_ (tp_id, tp_produit, tp_pu_ht, tp_upd) VALUES ('TP1', 'PRD1', 120, '2024-03-01 10:00'),
	('TP2', 'PRD2', 50, '2024-03-01 10:00');
INSERT INTO liencodeanalytique_ (la_id, la_produitid, la_chambreid, la_codeanalytiqueid, la_upd) VALUES
	('LA1', 'PRD1', '003f6500019683ca', 'ANA706', '2024-03-01 10:00'), ('LA2', 'PRD2', '003f650000000001', 'ANA706', '2024-03-01 10:00');
INSERT INTO opportunity (oppid, opptitle, oppentid, oppstatut_, oppmontanthorstaxe_, oppmontantttc_, oppupd, oppdepprischarg_) VALUES
	('OPP1', 'Contrôle 2024', 'ENT1', 'ACTIF', 120, 144, '2024-03-01 10:00', '003f6500019683ca'),
	('OPP2', 'Autre chambre', 'ENT1', 'ACTIF', 50, 60, '2024-03-01 10:00', '003f650000000001');
INSERT INTO baf_ (bf_id, bf_numref, bf_montantht, bf_montantttc, bf_upd) VALUES ('BAF1', 'CARA-0001', NULL, 144, '2024-03-01 10:00'),
	('BAF2', 'C57-0001', 50, 60, '2024-03-01 10:00');
