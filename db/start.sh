#!/usr/bin/env bash
# Starts the PostgreSQL 15 server that stands in for the Oracle database, as root on Debian.
# It installs postgresql-15 and postgresql-15-orafce where they are missing, starts the
# server, creates the role, the database contractmgnt with orafce on its search path, and
# the folder that gcOracledmpdir names, then loads db/schema.sql. Safe to run again.
set -euo pipefail
lcHere=$(cd "$(dirname "$0")" && pwd)
lcUser=${GMR_DBUSER:-contractmgnt}
lcPassword=${GMR_DBPASSWORD:-contractmgnt}
lcDmpdir=${GMR_DMPDIR:-/var/tmp/contractmgnt_dmp}

laMissing=()
for lcPackage in postgresql-15 postgresql-15-orafce; do
	dpkg -s "$lcPackage" >/dev/null 2>&1 || laMissing+=("$lcPackage")
done
if [ ${#laMissing[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${laMissing[@]}" >/dev/null
fi

pg_lsclusters -h | grep -q '^15 \+main ' || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
lcPort=$(pg_lsclusters -h | awk '$1 == 15 && $2 == "main" {print $3}')
for lnTry in $(seq 30); do
	pg_isready -q -h localhost -p "$lcPort" && break
	sleep 1
done

psql_admin() { su postgres -c "PGOPTIONS='-c client_min_messages=warning' psql -v ON_ERROR_STOP=1 -q -p $lcPort $*"; }
psql_admin "-v role=$lcUser -v password=$lcPassword" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN', :'role') WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'role') \gexec
ALTER ROLE :"role" PASSWORD :'password';
GRANT pg_read_server_files TO :"role";
SELECT format('CREATE DATABASE contractmgnt OWNER %I', :'role') WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = 'contractmgnt') \gexec
SQL
psql_admin "-d contractmgnt -v role=$lcUser" <<'SQL'
CREATE EXTENSION IF NOT EXISTS orafce;
GRANT EXECUTE ON FUNCTION pg_read_file(text) TO :"role";
ALTER DATABASE contractmgnt SET search_path = "$user", public, oracle;
SQL

mkdir -p "$lcDmpdir"
chmod 755 "$lcDmpdir"

PGPASSWORD=$lcPassword PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h localhost -p "$lcPort" -U "$lcUser" -d contractmgnt -f "$lcHere/schema.sql"
echo "database contractmgnt ready on localhost:$lcPort"
