#!/usr/bin/env bash
# Starts the hosts, then builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
scripts/hosts.sh
dotnet test WE.sln
