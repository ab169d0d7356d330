#!/usr/bin/env bash
# Serves the site as start.sh does, runs the tests against it and stops the site again.
cd "$(dirname "$0")"
setsid ./start.sh > /tmp/security-site.log 2>&1 &
site=$!
trap 'kill -- -$site' EXIT
until curl -sf -o /dev/null http://127.0.0.1:8080/Login.aspx; do
    kill -0 $site 2> /dev/null || { cat /tmp/security-site.log; exit 1; }
    sleep 1
done
dotnet test tests
