#!/usr/bin/env bash
# Builds and starts the program (start.sh), runs the HTTP tests against it, then stops it.
set -e
cd "$(dirname "$0")"
mkdir -p .run
./start.sh > .run/start.log 2>&1 &
pid=$!
trap 'kill $pid; wait $pid || true' EXIT
until [ "$(curl -s -o /dev/null -w '%{http_code}' -X POST -H 'Content-Type: application/json' http://127.0.0.1:5080/WebApi/api/public/login)" = 200 ]; do
  kill -0 $pid 2>/dev/null || { cat .run/start.log; exit 1; }
  sleep 1
done
dotnet test tests
