/*
 * Supplies the base migrator with a version dictionary listing ten databases and a queue of eight
 * upgraders. FillDBQueue receives that dictionary as an argument and builds every upgrader with
 * the same dictionary and service provider, so all of them share one set of versions.
 */
using System;
using System.Collections.Generic;
using GallaTor.Data;
using Lordaren.Belterex.Data;
using Lordaren.Elevage.Data;
using Lordaren.Ede.Data;
using Lordaren.InterServices.Data;
using Lordaren.InfraElevage.Data;

namespace Lordaren.Core.Data
{
	public sealed class LordarenDBMigrator : BaseDBMigrator
	{
		public LordarenDBMigrator(IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}

		protected override Queue<IDapperDBUpgrader> FillDBQueue(VersionDbDictionary dic, IServiceProvider serviceProvider)
		{
			// Important :l'ordre est impoortant (plusieurs chaines de versions de base de données).
			Queue<IDapperDBUpgrader> dbQueue = new();
			// A Queue hands items back in the order they were enqueued, so Elevage comes out first
			// and InterServices last; moving these lines changes the upgrade order.
			dbQueue.Enqueue(new ElevageDataUpgrader(dic, serviceProvider));
			dbQueue.Enqueue(new InfraElevageDataUpgrader(dic, serviceProvider));
			dbQueue.Enqueue(new BelterexIpgDataUpgrader(dic, serviceProvider));
			dbQueue.Enqueue(new BelterexIpg2DataUpgrader(dic, serviceProvider));
			dbQueue.Enqueue(new BelterexCpbDataUpgrader(dic, serviceProvider));
			dbQueue.Enqueue(new BelterexPerfDataUpgrader(dic, serviceProvider));
			dbQueue.Enqueue(new EdeDataUpgrader(dic, serviceProvider));
			dbQueue.Enqueue(new InterServicesDataUpgrader(dic, serviceProvider));

			return dbQueue;
		}

		protected override VersionDbDictionary BuildDBVersionDictionary()
		{
			var result = new VersionDbDictionary();

			AddDatabaseToDict(LordarenDatabases.Elevage, result);
			AddDatabaseToDict(LordarenDatabases.InfraElevage, result);
			AddDatabaseToDict(LordarenDatabases.BelterexIpg, result);
			AddDatabaseToDict(LordarenDatabases.BelterexIpg2, result);
			AddDatabaseToDict(LordarenDatabases.BelterexCpb, result);
			AddDatabaseToDict(LordarenDatabases.BelterexPerf, result);
			AddDatabaseToDict(LordarenDatabases.EdeNew, result);
			AddDatabaseToDict(LordarenDatabases.InterServicesNew, result);
			// Ede and InterServices each add a new and an old database here, while the queue holds
			// one upgrader for each of them.
			AddDatabaseToDict(LordarenDatabases.InterServicesOld, result);
			AddDatabaseToDict(LordarenDatabases.EdeOld, result);

			return result;
		}
	}
}
