#!/usr/bin/env bash
# Builds the solution and runs every test, with PostgreSQL started for the tests that need it.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh welnonix_tests
export WELNONIX_TEST_DB="${WELNONIX_TEST_DB:-Host=127.0.0.1;Port=5432;Database=welnonix_tests;Username=welnonix;Password=welnonix}"
dotnet test WelnoNix.Core.slnx
