#!/usr/bin/env bash
# Starts the hosts, then the site on http://127.0.0.1:5080.
set -euo pipefail
cd "$(dirname "$0")/.."
scripts/hosts.sh
exec dotnet run --project WE.Site -- --urls http://127.0.0.1:5080
