#!/usr/bin/env bash
# Tient lieu des serveurs de bases de données de Lordaren (SQL Server, et le PostgreSQL du CRM OCTAGRI) :
# démarre un PostgreSQL local (127.0.0.1:5432, utilisateur postgres sans mot de passe) si aucun ne répond,
# puis crée les bases de DatabaseSettings qui manquent. Relancer le script ne change rien.
#   bash stubs/db/start.sh          les bases du JobRunner (ELEVAGE, …)
#   bash stubs/db/start.sh TEST_    les mêmes bases préfixées (TEST_ELEVAGE, …), supprimées et recréées vides
# Une base créée reçoit le contenu du fichier stubs/db/<NOM>.sql s'il existe (NOM sans préfixe).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
prefix="${1:-}"
bin="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)"
psql=(env PGOPTIONS=--client-min-messages=warning psql -h 127.0.0.1 -p 5432 -U postgres -v ON_ERROR_STOP=1 -q)

if ! "$bin/pg_isready" -q -h 127.0.0.1 -p 5432; then
	# PostgreSQL refuse de tourner sous root : root le démarre sous l'utilisateur postgres, dans le dossier de celui-ci.
	if [ "$(id -u)" = 0 ]; then
		data="$(getent passwd postgres | cut -d: -f6)/lordaren-jobrunner"
		run=(runuser -u postgres --)
	else
		data="$here/data"
		run=()
	fi
	if [ ! -f "$data/PG_VERSION" ]; then
		mkdir -p "$data"
		[ "$(id -u)" = 0 ] && chown postgres: "$data"
		"${run[@]}" "$bin/initdb" -D "$data" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
	fi
	rm -f "$data/postmaster.pid" # laissé par un serveur arrêté brutalement : aucun ne répond
	"${run[@]}" "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w -o "-h 127.0.0.1 -p 5432 -k /tmp" start >/dev/null
fi

for name in ELEVAGE INFRA_ELEVAGE BELTEREX_IPG BELTEREX_IPG2 BELTEREX_CPB BELTEREX_PERF EDE INTER_SERVICES \
	INTER_SERVICES_OLD EDE_OLD OCTAGRI; do
	db="$prefix$name"
	[ -n "$prefix" ] && "${psql[@]}" -d postgres -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE);"
	if [ -z "$("${psql[@]}" -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db';")" ]; then
		"${psql[@]}" -d postgres -c "CREATE DATABASE \"$db\";"
		# Les bases SQL Server françaises lisent '01/12/2015' comme le 1er décembre 2015.
		[ "$name" != OCTAGRI ] && "${psql[@]}" -d postgres -c "ALTER DATABASE \"$db\" SET datestyle = 'ISO, DMY';"
		[ -f "$here/$name.sql" ] && "${psql[@]}" -d "$db" -f "$here/$name.sql"
	fi
done
echo "PostgreSQL : 127.0.0.1:5432, bases ${prefix}ELEVAGE … ${prefix}OCTAGRI prêtes."
