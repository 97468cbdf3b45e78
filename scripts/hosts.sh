#!/usr/bin/env bash
# Installs (if missing) and starts what the program and its tests need on this machine:
# PostgreSQL with the role and database of 010_WE/appsettings.json.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
need=()
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && apt-get install -y -qq "${need[@]}" >/dev/null
fi

# PostgreSQL
version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main >/dev/null
pg_ctlcluster "$version" main start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -h 127.0.0.1 -q && break; sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='we'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE we LOGIN CREATEDB PASSWORD 'we'\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='we'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE DATABASE we OWNER we\""
