#!/usr/bin/env bash
# Makes sure PostgreSQL runs on this machine and has the project's role and the database named in $1.
# Installs the postgresql package where it is missing, starts the cluster when it is down.
set -euo pipefail
database="${1:-welnonix}"

if ! command -v pg_lsclusters >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi

cluster=$(pg_lsclusters --no-header | head -n 1)
if [ -z "$cluster" ]; then
  version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
  pg_createcluster "$version" main >/dev/null
  cluster=$(pg_lsclusters --no-header | head -n 1)
fi
read -r version name port status _ <<<"$cluster"
if [ "$status" != "online" ]; then
  pg_ctlcluster "$version" "$name" start
fi

as_postgres() { (cd /tmp && runuser -u postgres -- psql -p "$port" -v ON_ERROR_STOP=1 -qtA "$@"); }
for _ in $(seq 1 30); do as_postgres -c "select 1" >/dev/null 2>&1 && break; sleep 1; done

if [ "$(as_postgres -c "select 1 from pg_roles where rolname = 'welnonix'")" != "1" ]; then
  as_postgres -c "create role welnonix login createdb password 'welnonix'"
fi
if [ "$(as_postgres -c "select 1 from pg_database where datname = '$database'")" != "1" ]; then
  as_postgres -c "create database $database owner welnonix"
fi
