#!/usr/bin/env bash
# Installs (if missing) and starts what the program and its tests need on this machine:
# PostgreSQL with the role and database of WE.Site/appsettings.json; OpenLDAP slapd on
# 127.0.0.1:389 loaded with scripts/ldap/we.ldif (the directory that stands in for Active
# Directory); the SMTP sink (aiosmtpd) on 127.0.0.1:2525 keeping every mail in the Maildir
# /var/tmp/we-mail.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
need=()
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
command -v slapd >/dev/null || need+=(slapd ldap-utils)
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need+=(python3-aiosmtpd)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && apt-get install -y -qq "${need[@]}" >/dev/null
fi

# PostgreSQL
version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main >/dev/null
pg_ctlcluster "$version" main start >/dev/null 2>&1 || true
for i in $(seq 1 30); do pg_isready -h 127.0.0.1 -q && break; sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='we'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE we LOGIN CREATEDB PASSWORD 'we'\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='we'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE DATABASE we OWNER we\""

# Directory (slapd), loaded afresh on every start
ldap=$(cd "$(dirname "$0")/ldap" && pwd)
data=/var/lib/we-ldap
pkill -x slapd 2>/dev/null && sleep 1 || true
rm -rf "$data" && mkdir -p "$data"
sed "s#SCHEMA_DIR#$ldap#g; s#DATA_DIR#$data#g" "$ldap/slapd.conf" > "$data/slapd.conf"
slapadd -q -f "$data/slapd.conf" -l "$ldap/we.ldif"
slapd -f "$data/slapd.conf" -h "ldap://127.0.0.1:389/"

# SMTP sink
mkdir -p /var/tmp/we-mail/tmp /var/tmp/we-mail/new /var/tmp/we-mail/cur
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox /var/tmp/we-mail >/dev/null 2>&1 &
  for i in $(seq 1 20); do (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.5; done
fi
