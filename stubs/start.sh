#!/usr/bin/env bash
# Starts the stand-in backend (stubs/ApiServer) on 127.0.0.1:5080 in the background and the phone (stubs/PhoneHost)
# in the foreground; the server stops when the phone quits. `bash stubs/start.sh < try.txt` runs a scripted try.
set -euo pipefail
cd "$(dirname "$0")/.."
log="${TMPDIR:-/tmp}/elnolin-api.log"
for p in stubs/ApiServer stubs/PhoneHost; do
  dotnet build "$p" -nologo -v q >"$log" 2>&1 || { cat "$log" >&2; exit 1; }
done
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls http://127.0.0.1:5080 >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null || true' EXIT
for _ in $(seq 100); do
  (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break
  kill -0 $server 2>/dev/null || { cat "$log" >&2; exit 1; }
  sleep 0.2
done
ELNOLIN_API_URL=http://127.0.0.1:5080 dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll
