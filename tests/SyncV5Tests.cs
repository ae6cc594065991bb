/*
 * Tests the two sync jobs that copy data into the V5 databases: job 502 for BELTEREX tables and
 * MajIC figures, and job 501 for octave tables and tiers. PrepareAsync recreates the databases and
 * runs job 1. It then executes each seed script in the database paired with it. EtatAsync reads a
 * single scalar string from the given database.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Process;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordaren.Apps.JobRunner.Tests;

public class SyncV5Tests
{
	[Fact]
	public async Task Le_job_502_copie_l_element_plus_recent_en_V6_saute_l_autre_et_echoue_sur_les_manquants()
	{
		// L'élément 2 (belterex.ADR) est plus récent en V6, le 88 (belterex.ABO_INTERNET…) ne l'est pas, les autres de la liste manquent.
		using var host = await PrepareAsync(
			(LordarenDatabases.InfraElevage, @"INSERT INTO progs.MAJIC_ELEMENTS VALUES (2, 'Adresses', '2024-03-02', 2, 5), (88, 'Abonnements', '2024-03-01', 1, 1);
				INSERT INTO progs.MAJIC_TABLES VALUES (1, 2, 'belterex.ADR', '2024-03-02', 2, 4);
				INSERT INTO progs.MAJIC_INSTRUCTIONSQL VALUES (1, 1, 'SELECT 1', '2024-03-02', 2, 3);"),
			(LordarenDatabases.EdeNew, "INSERT INTO belterex.ADR VALUES (1, 'a'), (2, 'b'); INSERT INTO belterex.ABO_INTERNET VALUES (1, 'c');"),
			(LordarenDatabases.EdeOld, @"INSERT INTO progs.MAJIC_ELEMENTS VALUES (2, '2024-03-01', 0, 0), (88, '2024-03-01', 0, 0);
				INSERT INTO progs.MAJIC_TABLES VALUES (1, '2024-03-01', 0, 0); INSERT INTO progs.MAJIC_INSTRUCTIONSQL VALUES (1, 1, '2024-03-01', 0, 0);
				INSERT INTO belterex.ADR VALUES (9, 'z');"));

		// The run ends Failed rather than Error: the elements missing from V6 count against the
		// run, yet element 2 is still copied.
		Assert.Equal(new JobResult(JobResultCode.Failed, "Le processus de synchronisation des tables BELTEREX vers la V5 a rencontré un certain nombre d'erreurs."),
			await host.RunJobAsync(502));
		// In V5, belterex.ADR now holds V6's rows 1 a and 2 b in place of 9 z, and ABO_INTERNET
		// stays empty. Element 2 takes V6's date and count, while element 88 keeps its old values.
		// Table 1 and statement 1.1 take V6's NbEnr and TpsExec.
		Assert.Equal("1a 2b | 0 | 2:2024-03-02:2 88:2024-03-01:0 | 1:2:4 | 1.1:2:3", await EtatAsync(host, LordarenDatabases.EdeOld,
			@"SELECT concat_ws(' | ', (SELECT string_agg(Id || Valeur, ' ' ORDER BY Id) FROM belterex.ADR), (SELECT count(*) FROM belterex.ABO_INTERNET),
				(SELECT string_agg(IdElement || ':' || DtMaj::date || ':' || NbEnr, ' ' ORDER BY IdElement) FROM progs.MAJIC_ELEMENTS),
				(SELECT IdTable || ':' || NbEnr || ':' || TpsExec FROM progs.MAJIC_TABLES),
				(SELECT CdTable || '.' || Ordre || ':' || NbEnr || ':' || TpsExec FROM progs.MAJIC_INSTRUCTIONSQL));"));
	}

	[Fact]
	public async Task Le_job_501_copie_les_tables_octave_et_les_tiers_et_recalcule_les_tarifs_de_chaque_comptabilite()
	{
		// The V6 tarif dates sit on either side of 2015-12-01, and row 3 already has a value in
		// its last column. InterServicesOld starts with an ACTOR row 9 z.
		using var host = await PrepareAsync(
			(LordarenDatabases.InterServicesNew, @"INSERT INTO octave.ACTOR VALUES (1, 'a'); INSERT INTO dbo.TIERS VALUES (1, 't');
				INSERT INTO octave.TARIF_PRODUIT VALUES (1, 'CAI', 'P1', '2015-11-30', NULL), (2, 'CAI', 'P2', '2015-12-01', NULL), (3, 'C52', 'P3', '2021-12-31', 'x');"),
			(LordarenDatabases.InterServicesOld, "INSERT INTO octave.ACTOR VALUES (9, 'z');"));

		Assert.Equal(new JobResult(JobResultCode.Success, "Le processus de synchronisation des tables OCTAGRI vers la V5 s'est terminé avec succès."),
			await host.RunJobAsync(501));
		// After the copy, ACTOR and TIERS hold only the V6 rows. Tarif 1, dated 2015-11-30, has no
		// identifier. Tarif 2, dated 2015-12-01, gets CAI-P2 built from its second and third
		// columns, and tarif 3 keeps x.
		Assert.Equal("1a | 1:- 2:CAI-P2 3:x | 1t", await EtatAsync(host, LordarenDatabases.InterServicesOld,
			@"SELECT concat_ws(' | ', (SELECT string_agg(Id || Valeur, ' ') FROM octave.ACTOR),
				(SELECT string_agg(Id || ':' || coalesce(IdentifiantTechnique, '-'), ' ' ORDER BY Id) FROM octave.TARIF_PRODUIT),
				(SELECT string_agg(Id || Valeur, ' ') FROM dbo.TIERS));"));
	}

	/// <summary>
	/// Scripts run in argument order, each on its own writable worker that is disposed once its
	/// script has run.
	/// </summary>
	private static async Task<IHost> PrepareAsync(params (DBId Db, string Sql)[] donnees)
	{
		TestDatabases.CreateFresh();
		var host = TestHost.Build();
		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(1)).Code);
		foreach (var (db, sql) in donnees)
		{
			using var worker = host.Services.GetRequiredService<IDbStore>().NewWorker<SqlServerDapperWorker>(db);
			await worker.ExecuteAsync(sql);
		}
		return host;
	}

	/// <summary>
	/// Uses a select-only worker. The result is null when the query returns NULL.
	/// </summary>
	private static async Task<string?> EtatAsync(IHost host, DBId db, string sql)
	{
		using var worker = host.Services.GetRequiredService<IDbStore>().NewSelectOnlyWorker<SqlServerDapperWorker>(db);
		return await worker.ExecuteScalarAsync<string>(sql);
	}
}
