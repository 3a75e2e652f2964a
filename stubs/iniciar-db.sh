#!/usr/bin/env bash
# Stand-in for the host's database server: starts Debian's PostgreSQL, gives the login that the
# example and the tests use (postgres/postgres, see TALINK_DB in the README) its password, and
# creates the host's configuration table.
set -e
cd "$(dirname "$0")"
if ! pg_isready -q
then
    # A server that was running when the machine's image was taken leaves its socket lock behind,
    # and the new server refuses to start while the PID in it belongs to any other process.
    rm -f /var/run/postgresql/.s.PGSQL.*.lock
    service postgresql start
fi
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
su postgres -c "PGOPTIONS=--client-min-messages=warning psql -q" < MileLio.Commons/ConfigDB.sql
