#!/usr/bin/env bash
# Builds, starts MariaDB on a fresh database and the site, runs the tests, stops what it started.
set -e
. "$(dirname "$0")/services.sh"
build
rm -rf "$RUN/testdb"
trap stop_all EXIT
start_db "$RUN/testdb"
start_site
xvfb-run -a dotnet test "$ROOT/tests/Forum.Tests.csproj" -nologo "$@"
