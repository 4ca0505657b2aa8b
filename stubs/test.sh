#!/usr/bin/env bash
# README's test command: starts the stand-in servers when needed, runs the tests, stops what it started.
set -u
. "$(dirname "$0")/servers.sh" || exit 1
dotnet test "$ROOT/tests/ContactTransfer2.Tests" --logger "console;verbosity=normal" "$@"
status=$?
[ -n "$STARTED_PIDS" ] && kill $STARTED_PIDS 2>/dev/null
exit $status
