#!/usr/bin/env bash
# Starts the local PostgreSQL server if it is not running, then builds and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
if [ -z "${ACCOUNTING_DB:-}" ]; then
  if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
  fi
  cluster=$(pg_lsclusters -h | awk 'NR==1 {print $1" "$2}')
  pg_lsclusters -h | awk 'NR==1 {print $4}' | grep -q online || pg_ctlcluster $cluster start
  su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres';\"" >/dev/null
fi
dotnet test Talrenia.Accounting.sln "$@"
