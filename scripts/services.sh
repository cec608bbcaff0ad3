# Functions that start and stop what the forum runs on: MariaDB (standing in for SQL Server), fastcgi-mono-server4
# and nginx. Sourced by start.sh and test.sh. All state lives under .run/ of the checkout.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=$ROOT/.run
WEBROOT=$ROOT/003_forum/src
SCRIPTS=$ROOT/002_ForumsConfig/src/webInterface/ForumsConfig/ForumsConfig/scripts
ADMIN_NAME=${ADMIN_NAME:-Administrator}
ADMIN_EMAIL=${ADMIN_EMAIL:-admin@forum.test}
ADMIN_PASS=${ADMIN_PASS:-admin}

build() {
	dotnet build "$ROOT/003_forum/forum.csproj" -nologo -v q
}

# start_db DATADIR: runs mariadbd on 127.0.0.1:3307; creates the forum database from the setup scripts the first time.
start_db() {
	local data=$1 fresh=
	mkdir -p "$RUN"
	if [ ! -d "$data/mysql" ]; then
		mariadb-install-db --datadir="$data" --user=root --auth-root-authentication-method=normal >"$RUN/db-install.log" 2>&1
		fresh=1
	fi
	mariadbd --datadir="$data" --user=root --socket="$data/sock" --port=3307 --bind-address=127.0.0.1 \
		--lower-case-table-names=1 --pid-file="$data/pid" >"$RUN/db.log" 2>&1 &
	for i in $(seq 60); do mariadb --socket="$data/sock" -uroot -e 'select 1' >/dev/null 2>&1 && break; sleep 0.5; done
	if [ -n "$fresh" ]; then
		mariadb --socket="$data/sock" -uroot -e 'create database forum'
		sed -e "s/\[ADMIN_NAME\]/$ADMIN_NAME/g" -e "s/\[ADMIN_EMAIL\]/$ADMIN_EMAIL/g" -e "s/\[ADMIN_PASS\]/$ADMIN_PASS/g" \
			"$SCRIPTS/sqlserver_tables.txt" | mariadb --socket="$data/sock" -uroot forum
		mariadb --socket="$data/sock" -uroot forum <"$SCRIPTS/sqlserver_stats_sp.txt"
	fi
}

start_site() {
	mkdir -p "$RUN/nginx-body" "$RUN/nginx-fcgi"
	cat >"$RUN/nginx.conf" <<CONF
daemon off; pid $RUN/nginx.pid; error_log $RUN/nginx.err;
events {}
http {
  access_log off; client_body_temp_path $RUN/nginx-body; fastcgi_temp_path $RUN/nginx-fcgi;
  client_max_body_size 10m;
  server {
    listen 127.0.0.1:8080; root $WEBROOT;
    location / {
      index default.aspx; fastcgi_index default.aspx; fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
	# Mono 6.8's JIT with these three optimisations on can skip re-raising a Response.Redirect's ThreadAbortException
	# at the end of a catch {}; it then fires later, at random, and the request ends in a 500 (ThreadStateException).
	MONO_ENV_OPTIONS=-O=-cfold,-consprop,-copyprop fastcgi-mono-server4 /applications=/:"$WEBROOT/" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
	echo $! >"$RUN/fastcgi.pid"
	nginx -c "$RUN/nginx.conf" &
	for i in $(seq 120); do [ "$(curl -s -o /dev/null -w "%{http_code}" http://127.0.0.1:8080/default.aspx)" != 502 ] && break; sleep 0.5; done
}

stop_all() {
	for f in "$RUN/nginx.pid" "$RUN/fastcgi.pid" "$RUN"/*/pid; do
		[ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
	done
	rm -f "$RUN/fastcgi.pid"
	wait 2>/dev/null || true
}
