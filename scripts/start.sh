#!/usr/bin/env bash
# Starts the forum at http://127.0.0.1:8080/default.aspx (MariaDB in .run/db, created the first time, with the
# admin ADMIN_EMAIL / ADMIN_PASS, by default admin@forum.test / admin). Ctrl-C stops it.
set -e
. "$(dirname "$0")/services.sh"
build
trap stop_all EXIT
start_db "$RUN/db"
start_site
echo "Forums.NET: http://127.0.0.1:8080/default.aspx (Ctrl-C stops)"
wait
