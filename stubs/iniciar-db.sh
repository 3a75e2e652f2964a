#!/usr/bin/env bash
# Stand-in for the host's database server: starts Debian's PostgreSQL, gives the login that the
# example and the tests use (postgres/postgres, see TALINK_DB in the README) its password, and
# creates the host's configuration table.
set -e
cd "$(dirname "$0")"
service postgresql start
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
su postgres -c "PGOPTIONS=--client-min-messages=warning psql -q" < MileLio.Commons/ConfigDB.sql
