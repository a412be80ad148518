#!/usr/bin/env bash
# Builds everything, starts the MyService stand-in on a free loopback port, runs the tests under
# mono and stops the stand-in again, passing or failing.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MyServiceDynamicService.slnx -nologo -v quiet

log=$(mktemp)
dotnet stubs/MyService/bin/Debug/net10.0/MyService.dll --urls http://127.0.0.1:0 >"$log" 2>&1 &
service=$!
trap 'kill $service; rm -f "$log"' EXIT
for _ in $(seq 100); do
  address=$(grep -o 'Now listening on: http://[0-9.:]*' "$log" | cut -d' ' -f4 || true)
  [ -n "$address" ] && break
  sleep 0.2
done
[ -n "$address" ] || { cat "$log"; exit 1; }

export MYSERVICE_URL="$address/email_modul_2/MyService.asmx"
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  tests/bin/Debug/net48/MyServiceDynamicService.Tests.dll "$@"
