# Starts, when they are not already running, the stand-ins the app talks to: S3 (moto_server, with the
# bucket tc2photos) and the CVData server, both on 127.0.0.1, and points the app at them.
# Source it: `. stubs/servers.sh`; STARTED_PIDS then holds what it started.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
MOTO_PORT="${MOTO_PORT:-5000}"
CVDATA_PORT="${CVDATA_PORT:-5080}"
export AWS_ENDPOINT_URL="http://127.0.0.1:$MOTO_PORT"
export CVDATA_URL="http://127.0.0.1:$CVDATA_PORT/"
export CVDATA_OUTBOX="${CVDATA_OUTBOX:-$ROOT/.run/outbox}"
STARTED_PIDS=""
mkdir -p "$ROOT/.run"

wait_for() { # url
  for _ in $(seq 1 100); do curl -s -o /dev/null "$1" && return 0; sleep 0.2; done
  echo "servers: $1 does not answer" >&2; return 1
}

if ! curl -s -o /dev/null "$AWS_ENDPOINT_URL"; then
  moto_server -H 127.0.0.1 -p "$MOTO_PORT" >"$ROOT/.run/moto.log" 2>&1 &
  STARTED_PIDS="$STARTED_PIDS $!"
  wait_for "$AWS_ENDPOINT_URL"
fi
curl -s -o /dev/null -X PUT "$AWS_ENDPOINT_URL/tc2photos"

if ! curl -s -o /dev/null "${CVDATA_URL}settings?prefix=CT2"; then
  dotnet build "$ROOT/stubs/CVDataServer" -v q -nologo >"$ROOT/.run/cvdata-build.log" 2>&1 || { cat "$ROOT/.run/cvdata-build.log"; return 1; }
  dotnet "$ROOT/stubs/CVDataServer/bin/Debug/net10.0/CVDataServer.dll" --urls "http://127.0.0.1:$CVDATA_PORT" >"$ROOT/.run/cvdata.log" 2>&1 &
  STARTED_PIDS="$STARTED_PIDS $!"
  wait_for "${CVDATA_URL}settings?prefix=CT2"
fi
