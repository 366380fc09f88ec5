#!/bin/bash
# Builds, starts the site as start.sh does, runs the tests against it, then stops it.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
export BWP_PORT="${BWP_PORT:-8080}" MONO_IOMAP=all
export BWP_SITE_URL="http://127.0.0.1:$BWP_PORT/map/"
dotnet build "$root/src/bwp_map.csproj" -c Release -v q -nologo
bash "$root/scripts/start.sh" --no-build > /tmp/bwp_map_site.log 2>&1 &
site=$!
trap 'kill $site 2>/dev/null; wait $site 2>/dev/null' EXIT
for i in $(seq 60); do
    curl -sf -o /dev/null "${BWP_SITE_URL}index_en.htm" && break
    sleep 1
done
dotnet test "$root/tests/bwp_map.Tests" -c Release -nologo
