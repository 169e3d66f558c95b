#!/usr/bin/env bash
# Stand-in database: starts MariaDB (playing the host's SQL Server) on 127.0.0.1, port
# ZALLEVIA_DB_PORT (default 3307), data folder outside the repository, and loads the schema of the
# host stand-in and of the three parts. A server already running on that folder is reused; the
# schema is loaded anew each time, then any .sql files given as arguments (such as example/demo.sql).
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
port=${ZALLEVIA_DB_PORT:-3307}
dir=${ZALLEVIA_DB_DIR:-/tmp/zallevia-mariadb-$port}
client=(mariadb -S "$dir/sock" -uroot)

if ! mariadb-admin -S "$dir/sock" -uroot ping >/dev/null 2>&1; then
  rm -rf "$dir" && mkdir -p "$dir"
  mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
  nohup mariadbd --user=root --datadir="$dir/data" --socket="$dir/sock" --port="$port" --bind-address=127.0.0.1 \
    >"$dir/server.log" 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin -S "$dir/sock" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
  mariadb-admin -S "$dir/sock" -uroot ping >/dev/null
fi

for f in "$top"/stubs/Zallevia.Framework/sql/*.sql "$top"/Zallevia.Integrations/sql/*.sql \
         "$top"/Zallevia.LMS/sql/*.sql "$top"/Zallevia.PayPal/sql/*.sql "$@"; do
  [ -f "$f" ] || continue
  "${client[@]}" < "$f"
done
echo "MariaDB on 127.0.0.1:$port, schema loaded"
