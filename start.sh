#!/usr/bin/env bash
# Arranca el servicio en http://127.0.0.1:8080/ZALNEZOWS.asmx hasta Ctrl-C o SIGTERM:
# stubs/sqlserver.py (puerto 1433) con db/Zalnezo.sql y los archivos SQL dados, fastcgi-mono-server4 y nginx.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
run=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
python3 stubs/sqlserver.py 1433 db/Zalnezo.sql "$@" & pids+=($!)
fastcgi-mono-server4 --applications=/:"$PWD/src" --socket=tcp:127.0.0.1:9000 & pids+=($!)
nginx -p "$run" -c "$PWD/conf/nginx.conf" & pids+=($!)
wait -n
