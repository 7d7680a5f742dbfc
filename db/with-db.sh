#!/usr/bin/env bash
# Runs COMMAND... against the local PostgreSQL cluster 15/main, which stands in for SQL Server:
# starts the cluster when it is down, creates the login role, the database and TB_Profile when
# they are missing, and exports SILENCEORM_CONNECTION. Starting the cluster needs root.
set -euo pipefail

if ! pg_lsclusters -h 15 main | grep -q online; then
    # The cluster is down, so a socket lock naming its data directory was left by a postmaster that
    # is gone; the start refuses it when its PID has since gone to another postgres-owned process.
    lock=/var/run/postgresql/.s.PGSQL.5432.lock
    if [ -f "$lock" ] && [ "$(sed -n 2p "$lock")" = /var/lib/postgresql/15/main ]; then
        rm -f "$lock"
    fi
    pg_ctlcluster 15 main start
fi

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ -z "$(as_postgres -c "SELECT 1 FROM pg_roles WHERE rolname = 'silenceorm'")" ]; then
    as_postgres -c "CREATE ROLE silenceorm LOGIN PASSWORD 'silenceorm'"
fi
if [ -z "$(as_postgres -c "SELECT 1 FROM pg_database WHERE datname = 'silenceorm'")" ]; then
    as_postgres -c "CREATE DATABASE silenceorm OWNER silenceorm"
fi

export PGHOST=localhost PGUSER=silenceorm PGPASSWORD=silenceorm PGDATABASE=silenceorm
if [ -z "$(psql -qtA -c "SELECT to_regclass('tb_profile')")" ]; then
    psql -v ON_ERROR_STOP=1 -q -f "$(dirname "$0")/TB_Profile.sql"
fi

export SILENCEORM_CONNECTION="Host=localhost;Username=silenceorm;Password=silenceorm;Database=silenceorm"
exec "$@"
