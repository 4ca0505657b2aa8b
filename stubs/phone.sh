#!/usr/bin/env bash
# Starts the stand-in servers when needed, then the stand-in phone with the app; FOLDER is the phone.
# Usage: stubs/phone.sh FOLDER   (commands on standard input: tap, type, pick, answer, sleep, resume, quit)
set -e
[ $# -eq 1 ] || { echo "usage: stubs/phone.sh FOLDER" >&2; exit 2; }
. "$(dirname "$0")/servers.sh"
dotnet build "$ROOT/stubs/Phone" -v q -nologo >"$ROOT/.run/phone-build.log" 2>&1 || { cat "$ROOT/.run/phone-build.log"; exit 1; }
exec dotnet "$ROOT/stubs/Phone/bin/Debug/net10.0/Phone.dll" "$1"
