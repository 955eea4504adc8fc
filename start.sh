#!/usr/bin/env bash
# Builds the app and serves it at http://127.0.0.1:$PORT/WebApi until stopped (Ctrl-C):
# PostgreSQL (Debian's cluster), fastcgi-mono-server4 running the web root, nginx in front of it.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-5080}
FASTCGI_PORT=${FASTCGI_PORT:-5081}
root=$PWD/src/PrilaVik.Web.Api
run=$PWD/.run
mkdir -p "$run/logs"
dotnet build -nologo -v q "$root/PrilaVik.Web.Api.csproj"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
trap 'exit 143' INT TERM

read -r version cluster _ status _ < <(pg_lsclusters -h | head -n 1)
if [ "$status" != online ]; then
  pg_ctlcluster "$version" "$cluster" start
  pids+=($(head -n 1 "/var/lib/postgresql/$version/$cluster/postmaster.pid"))
fi
psql() { runuser -u postgres -- psql -qtA "$@"; }
[ -n "$(psql -c "SELECT 1 FROM pg_roles WHERE rolname = 'prilavik'")" ] || psql -c "CREATE ROLE prilavik LOGIN PASSWORD 'prilavik'"
[ -n "$(psql -c "SELECT 1 FROM pg_database WHERE datname = 'prilavik'")" ] || psql -c "CREATE DATABASE prilavik OWNER prilavik"

fastcgi-mono-server4 /applications=/WebApi:"$root" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$run/logs/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$run/nginx.conf" <<CONF
user root;
error_log logs/error.log;
pid nginx.pid;
events {}
http {
  access_log logs/access.log;
  client_max_body_size 50m;
  client_body_temp_path tmp;
  server {
    listen 127.0.0.1:$PORT;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
CONF
nginx -p "$run" -c nginx.conf -g 'daemon off;' &
pids+=($!)
echo "Serving http://127.0.0.1:$PORT/WebApi"
wait
