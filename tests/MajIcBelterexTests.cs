/*
 * Tests the IC BELTEREX reload jobs 111 and 112 against freshly recreated test databases. Each
 * test seeds one programme into the infra database: its elements, the ordered tables of each
 * element and the ordered SQL statements of each table. It then runs a job through the test host
 * and reads back two strings. The first holds the rows of the EDE tables. The second holds the
 * counts recorded on the elements, tables and statements that have both DtMaj and TpsExec set.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Process;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordaren.Apps.JobRunner.Tests;

public class MajIcBelterexTests
{
	// Le programme PROG : l'élément 2 remplit belterex.ADR, puis l'élément 24 belterex.ENT
	private const string Programme = @"INSERT INTO progs.MAJIC_PROGRAMMES VALUES ('PROG', 'Programme');
		INSERT INTO progs.MAJIC_ELEMENTS (IdElement, Libelle) VALUES (2, 'Adresses'), (24, 'Entreprises');
		INSERT INTO progs.MAJIC_PROGRAMMES_ELEMENTS VALUES ('PROG', 2, 1), ('PROG', 24, 2);
		INSERT INTO progs.MAJIC_TABLES (IdTable, IdElement, Nom) VALUES (1, 2, 'belterex.ADR'), (2, 24, 'belterex.ENT');
		INSERT INTO progs.MAJIC_INSTRUCTIONSQL (CdTable, Ordre, InstructionSql) VALUES (1, 1, 'TRUNCATE TABLE belterex.ADR'),
			(1, 2, 'INSERT INTO belterex.ADR (Id, Valeur) VALUES (1, ''a''), (2, ''b'')'), (2, 1, 'INSERT INTO belterex.ENT (Id, Valeur) VALUES (1, ''c'')');";

	// Les lignes des tables EDE
	private const string Etat = @"SELECT string_agg(t || Id || Valeur, ' ' ORDER BY t, Id)
		FROM (SELECT 'ADR' t, Id, Valeur FROM belterex.ADR UNION ALL SELECT 'ENT', Id, Valeur FROM belterex.ENT) l;";

	// Les chiffres MajIC enregistrés : nombre d'enregistrements des éléments, des tables, des instructions
	private const string Chiffres = @"SELECT concat_ws(' | ',
		(SELECT string_agg(IdElement || ':' || NbEnr, ' ' ORDER BY 1) FROM progs.MAJIC_ELEMENTS WHERE DtMaj IS NOT NULL AND TpsExec IS NOT NULL),
		(SELECT string_agg(IdTable || ':' || NbEnr, ' ' ORDER BY 1) FROM progs.MAJIC_TABLES WHERE DtMaj IS NOT NULL AND TpsExec IS NOT NULL),
		(SELECT string_agg(CdTable || '.' || Ordre || ':' || NbEnr, ' ' ORDER BY 1) FROM progs.MAJIC_INSTRUCTIONSQL WHERE DtMaj IS NOT NULL AND TpsExec IS NOT NULL));";

	[Fact]
	public async Task Le_job_111_recharge_les_elements_du_programme()
	{
		using var host = await PrepareAsync();

		Assert.Equal(new JobResult(JobResultCode.Success, "Le processus de rechargement IC BELTEREX [PROG] s'est terminé avec succès."), await host.RunJobAsync(111, "PROG"));
		// The counts read element:rows, then table:rows, then table.order:rows. The TRUNCATE
		// statement is recorded with -1, while the insert into belterex.ADR records 2, the same
		// figure recorded for table 1 and element 2.
		Assert.Equal(("ADR1a ADR2b ENT1c", "2:2 24:1 | 1:2 2:1 | 1.1:-1 1.2:2 2.1:1"), await EtatAsync(host));
	}

	[Fact]
	public async Task Le_job_112_ne_recharge_que_les_elements_listes_et_refuse_une_option_non_entiere()
	{
		using var host = await PrepareAsync();

		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(112, "24")).Code);
		// Only element 24 is listed, so belterex.ADR stays empty and only element 24, its table 2
		// and statement 2.1 receive recorded figures.
		Assert.Equal(("ENT1c", "24:1 | 2:1 | 2.1:1"), await EtatAsync(host));

		// Options are separated by ';'. The part "x" is not an integer, which turns the whole run
		// into Error with a message naming that option.
		var erreur = await host.RunJobAsync(112, "44;x");
		Assert.Equal(JobResultCode.Error, erreur.Code);
		Assert.Contains("L'option <x> ne peut pas être traitée car elle ne correspond pas à un nombre entier.", erreur.Message);
	}

	[Fact]
	public async Task Un_element_en_erreur_est_annule_et_les_autres_sont_recharges()
	{
		// The seeded row ADR 9 z plus a broken statement of order 2 (only table 1 has one) make
		// element 2 fail after its TRUNCATE has run.
		using var host = await PrepareAsync("INSERT INTO belterex.ADR VALUES (9, 'z');", "UPDATE progs.MAJIC_INSTRUCTIONSQL SET InstructionSql='INSERT INTO belterex.ADR VALUES (' WHERE Ordre=2;");

		Assert.Equal(new JobResult(JobResultCode.Error, "Une erreur s'est produite lors du processus de rechargement IC BELTEREX [PROG]."), await host.RunJobAsync(111, "PROG"));
		// Row 9 z survives, so element 2's TRUNCATE was rolled back with the rest of that element.
		// Only element 24's figures are recorded, and the run as a whole still reports Error.
		Assert.Equal(("ADR9z ENT1c", "24:1 | 2:1 | 2.1:1"), await EtatAsync(host));
	}

	/// <summary>
	/// Recreates the databases, builds a host and requires job 1 to succeed before seeding. The
	/// infra argument is appended to the programme SQL, so it can alter the rows just inserted. The
	/// ede argument runs in EdeNew only when it is non-empty.
	/// </summary>
	private static async Task<IHost> PrepareAsync(string ede = "", string infra = "")
	{
		TestDatabases.CreateFresh();
		var host = TestHost.Build();
		Assert.Equal(JobResultCode.Success, (await host.RunJobAsync(1)).Code);
		var dbStore = host.Services.GetRequiredService<IDbStore>();
		using var dbInfra = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		await dbInfra.ExecuteAsync(Programme + infra);
		if (ede.Length > 0)
		{
			using var dbEde = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.EdeNew);
			await dbEde.ExecuteAsync(ede);
		}
		return host;
	}

	/// <summary>
	/// Opens select-only workers on both databases. Either returned string may be null when
	/// string_agg finds no rows.
	/// </summary>
	private static async Task<(string?, string?)> EtatAsync(IHost host)
	{
		var dbStore = host.Services.GetRequiredService<IDbStore>();
		using var dbEde = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.EdeNew);
		using var dbInfra = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		return (await dbEde.ExecuteScalarAsync<string>(Etat), await dbInfra.ExecuteScalarAsync<string>(Chiffres));
	}
}
