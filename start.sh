#!/usr/bin/env bash
# Builds the site, sets up its database and serves it on http://127.0.0.1:8080/ until stopped.
set -e
cd "$(dirname "$0")"
db/setup.sh
dotnet build Security.csproj
trap 'kill $fastcgi' EXIT
fastcgi-mono-server4 /applications=/:"$PWD/site" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
nginx -p site -c ../nginx.conf
