#!/usr/bin/env bash
# Starts the app here: the web stand-in (stubs/Web) on a loopback port, then the phone stand-in
# (stubs/Phone) with http_proxy pointing at it. PORT (default 5080) and SITE (default the sample site) may be set.
set -eu
cd "$(dirname "$0")/.."
port=${PORT:-5080}
for project in stubs/Web stubs/Phone; do dotnet build "$project" -v q --nologo >&2; done
dotnet stubs/Web/bin/Debug/net10.0/Web.dll "$port" "${SITE:-stubs/Web/site}" &
trap 'kill $!' EXIT
until (: > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
http_proxy="http://127.0.0.1:$port" dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
