// Tient lieu du framework GallaTor (non publié) : upgrader d'une base par scripts SQL versionnés.
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Data;

/// <summary>
/// Upgrader d'une base : fait passer ses scripts en attente, de la version courante à la sienne.
/// Ses scripts sont les ressources de son assembly nommées <c>…/Scripts/&lt;base&gt;/&lt;NNNN&gt;_&lt;objet&gt;.sql</c> :
/// NNNN est la version que le script donne à la base.
/// </summary>
public abstract partial class BaseDapperDBUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider, DBId dbId) : IDapperDBUpgrader
{
	/// <summary>
	/// La table, dans chaque base migrée, des versions passées.
	/// </summary>
	internal const string VersionTable = "public.DBVERSION";

	/// <inheritdoc />
	public DBId DbId { get; } = dbId;

	/// <inheritdoc />
	public int Version => Scripts.Count == 0 ? 0 : Scripts.Keys[^1];

	/// <summary>
	/// Les versions courantes des bases.
	/// </summary>
	protected VersionDbDictionary Versions { get; } = dic;

	/// <summary>
	/// Le fournisseur de services.
	/// </summary>
	protected IServiceProvider ServiceProvider { get; } = serviceProvider;

	private SortedList<int, string> Scripts => new(GetType().Assembly.GetManifestResourceNames()
		.Select(name => (Name: name, Match: ScriptRegex().Match(name.Replace('\\', '/'))))
		.Where(s => s.Match.Success && s.Match.Groups[1].Value == DbId.Name)
		.ToDictionary(s => int.Parse(s.Match.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), s => s.Name));

	/// <inheritdoc />
	public async Task<bool> UpgradeAsync(CancellationToken cancellationToken = default)
	{
		var pending = Scripts.Where(s => s.Key > Versions.GetValueOrDefault(DbId)).ToList();
		if (pending.Count == 0)
		{
			return false;
		}

		using var worker = ServiceProvider.GetRequiredService<IDbStore>().NewWorker<DapperWorker>(DbId, 0);
		var connection = worker.Connection;
		await using var transaction = await connection.BeginTransactionAsync(cancellationToken);
		await connection.ExecuteAsync(
			$"CREATE TABLE IF NOT EXISTS {VersionTable} (Version int PRIMARY KEY, Script varchar(250) NOT NULL, DtMaj timestamp NOT NULL DEFAULT now());",
			transaction: transaction);
		foreach (var (version, name) in pending)
		{
			using var reader = new StreamReader(GetType().Assembly.GetManifestResourceStream(name)!);
			await connection.ExecuteAsync(await reader.ReadToEndAsync(cancellationToken), transaction: transaction, commandTimeout: worker.CommandTimeout);
			await connection.ExecuteAsync($"INSERT INTO {VersionTable} (Version, Script) VALUES (@version, @name);", new { version, name }, transaction);
		}
		await transaction.CommitAsync(cancellationToken);
		Versions[DbId] = pending[^1].Key;
		return true;
	}

	[GeneratedRegex(@"/Scripts/([^/]+)/(\d+)_[^/]*\.sql$")]
	private static partial Regex ScriptRegex();
}
