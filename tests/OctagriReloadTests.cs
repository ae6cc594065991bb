/*
 * Tests the OCTAGRI reload into the Elevage database, then the check of cheptels against OCTAGRI
 * enterprises. The first test runs job 102, edits one OCTAGRI row and deletes one tracking row,
 * then runs job 101. After each job it compares the single string built by EtatElevage. It ends
 * with a host whose OCTAGRI connection points at an unreachable port. The second test seeds an
 * ignored anomaly and calls TiersBelterexOctagriChecker directly within its own scope.
 */
using GallaTor.Data;
using GallaTor.Data.PostgreSql;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.Core.StrongIds;
using Lordaren.Elevage.Ipg.Repositories;
using Lordaren.Elevage.Octagri;
using Lordaren.InfraElevage.Process;
using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.Apps.JobRunner.Tests;

public class OctagriReloadTests
{
	// Le suivi des tables (table:mode:nombre), les lignes rechargées, les adresses (parent:type de table, type d'adresse), les tiers, les anomalies
	private const string EtatElevage = @"SELECT concat_ws(' | ',
		(SELECT string_agg(NomTable || ':' || ModeRechargement || ':' || NbEnr, ' ' ORDER BY NomTable) FROM octagri.SUIVI_MAJ),
		(SELECT string_agg(l, ', ' ORDER BY l) FROM (SELECT ActId || ' ' || NomPrenom AS l FROM octagri.ACTOR
			UNION ALL SELECT concat_ws(' ', EntId, EntNumDet, EntCorpName, Actif, EntDateCessJur) FROM octagri.ENTERPRISE
			UNION ALL SELECT LocId || ' ' || Actif FROM octagri.LOCATION UNION ALL SELECT LgId || ' ' || Actif FROM octagri.LIEUGEOGRAPHIQUE
			UNION ALL SELECT LaId FROM octagri.LIENCODEANALYTIQUE UNION ALL SELECT PrdId FROM octagri.PRODUCT
			UNION ALL SELECT TpId FROM octagri.TARIF_PRODUIT UNION ALL SELECT OppId FROM octagri.OPPORTUNITY
			UNION ALL SELECT BfId || ' ' || BfMontantHT FROM octagri.BAF) t),
		(SELECT string_agg(OctParentId || ':' || TypeTable || TypeAdresse, ' ' ORDER BY OctParentId, TypeTable, TypeAdresse) FROM octagri.ADRESSE),
		(SELECT string_agg(concat_ws(' ', NumDet, Nom, Actif), ', ' ORDER BY NumDet) FROM dbo.TIERS),
		(SELECT string_agg(NumCheptel || ':' || Statut, ' ' ORDER BY NumCheptel) FROM ipg.ANO_CHEPT_OCTAGRI));";

	[Fact]
	public async Task Le_job_102_recharge_tout_puis_le_101_les_lignes_modifiees_et_les_tables_sans_suivi()
	{
		TestDatabases.CreateFresh();
		using var host = TestHost.Build();
		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(1)).Code);
		var dbStore = host.Services.GetRequiredService<IDbStore>();
		using var elevage = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage);

		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(102)).Code);
		// Each tracking entry is table:mode:rows. After job 102, every table shows mode 2, and
		// ENTERPRISE shows two rows: ENT1 active and ENT2 inactive. The same pair appears in
		// dbo.TIERS, and cheptels 067001002 and 067001003 are both recorded with status A.
		Assert.Equal("ACTOR:2:1 BAF:2:1 ENTERPRISE:2:2 LIENCODEANALYTIQUE:2:1 LIEUGEOGRAPHIQUE:2:1 LOCATION:2:1 OPPORTUNITY:2:1 PRODUCT:2:1 TARIF_PRODUIT:2:1"
			+ " | ACT1 MULLER Jean, BAF1 0.00, ENT1 067001001 GAEC DU RIED 1, ENT2 067001002 EARL DES PRES 0, LA1, LG1 1, LOC1 1, OPP1, PRD1, TP1"
			+ " | ENT1:11 ENT1:12 ENT2:11 LG1:31 LOC1:21 | 067001001 GAEC DU RIED 1, 067001002 EARL DES PRES 0 | 067001002:A 067001003:A",
			await elevage.ExecuteScalarAsync<string>(EtatElevage));

		// The UPDATE runs through ExecuteReaderAsync on the PostgreSQL worker, and the reader is
		// disposed at once. entupd is moved forward, so the next run sees ENT2 as changed.
		using (var octagri = dbStore.NewWorker<PostgreSqlDapperWorker>(LordarenDatabases.OctagriProd))
			(await octagri.ExecuteReaderAsync("UPDATE enterprise SET entcorpname='EARL DU PRE', entupd='2024-04-01 10:00' WHERE entid='ENT2';", null, null)).Dispose();
		// With PRODUCT's tracking row gone, job 101 reloads that table in mode 2 again, as the
		// expected PRODUCT:2:1 shows.
		await elevage.ExecuteAsync("DELETE FROM octagri.SUIVI_MAJ WHERE NomTable='PRODUCT';");

		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(101)).Code);
		// Tables that are still tracked show mode 1. Only ENTERPRISE counts one changed row, and
		// the new corporate name reaches both octagri.ENTERPRISE and dbo.TIERS while every other
		// row stays as before.
		Assert.Equal("ACTOR:1:0 BAF:1:0 ENTERPRISE:1:1 LIENCODEANALYTIQUE:1:0 LIEUGEOGRAPHIQUE:1:0 LOCATION:1:0 OPPORTUNITY:1:0 PRODUCT:2:1 TARIF_PRODUIT:1:0"
			+ " | ACT1 MULLER Jean, BAF1 0.00, ENT1 067001001 GAEC DU RIED 1, ENT2 067001002 EARL DU PRE 0, LA1, LG1 1, LOC1 1, OPP1, PRD1, TP1"
			+ " | ENT1:11 ENT1:12 ENT2:11 LG1:31 LOC1:21 | 067001001 GAEC DU RIED 1, 067001002 EARL DU PRE 0 | 067001002:A 067001003:A",
			await elevage.ExecuteScalarAsync<string>(EtatElevage));

		// Port 1 on the loopback address has no OCTAGRI server, so the differential run must end
		// with Error and the generic message.
		using var sansOctagri = TestHost.Build("--DatabaseSettings:Octagri=Host=127.0.0.1;Port=1;Username=postgres;Database=OCTAGRI");
		Assert.Equal(new JobResult(JobResultCode.Error, "Une erreur s'est produite lors du processus de rechargement OCTAGRI [Differential]."),
			await sansOctagri.RunJobAsync(101));
	}

	[Fact]
	public async Task Un_cheptel_sans_entreprise_active_est_en_anomalie_sauf_si_elle_est_ignoree()
	{
		TestDatabases.CreateFresh();
		using var host = TestHost.Build();
		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(1)).Code);
		// Records anomaly SANS_ENT_ACTIVE for cheptel 067001003 with status 'X', the status the
		// repository query below selects.
		using (var elevage = host.Services.GetRequiredService<IDbStore>().NewWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage))
			await elevage.ExecuteAsync("INSERT INTO ipg.ANO_CHEPT_OCTAGRI VALUES ('067001003', 'SANS_ENT_ACTIVE', 'Ignorée', 'X', '01/03/2024');");
		using var scope = host.Services.CreateScope();

		// The ignored set is keyed by cheptel ID and anomaly code, built from every row with
		// status 'X'.
		var ignorees = new AnomalieTiersSet();
		foreach (var ano in await scope.ServiceProvider.GetRequiredService<IAnoCheptOctagriRepository>().GetAllByStatutAsync('X'))
			ignorees.Add(ano.Id, ano.CodeAnomalie);
		var checker = new TiersBelterexOctagriChecker(scope.ServiceProvider);

		// 067001003 passes because its anomaly is in the ignored set. 067001002 has no such entry
		// and fails with the code and message checked next.
		Assert.True((await checker.CheckTiersAsync((TiersId)"067001003", ignorees)).Passed);
		Assert.Equal(new TiersOctagriCheckResult((TiersId)"067001002", false, "SANS_ENT_ACTIVE",
			"Aucune entreprise active d'OCTAGRI n'a le numéro de détenteur du cheptel 067001002."), await checker.CheckTiersAsync((TiersId)"067001002", ignorees));
	}
}
