#!/usr/bin/env bash
# README's test command: starts the stand-in servers when needed, runs the tests, stops what it started.
set -u
. "$(dirname "$0")/servers.sh" || exit 1
dotnet test "$ROOT/tests/ContactTransfer2.Tests" --logger "console;verbosity=normal" "$@" 2>&1 | tee "$ROOT/.run/test.log"
status=${PIPESTATUS[0]}
passed=$(grep -oE '^ +Passed: +[0-9]+' "$ROOT/.run/test.log" | grep -oE '[0-9]+' | tail -1)
failed=$(grep -oE '^ +Failed: +[0-9]+' "$ROOT/.run/test.log" | grep -oE '[0-9]+' | tail -1)
echo "${passed:-0} passed, ${failed:-0} failed"
[ -n "$STARTED_PIDS" ] && kill $STARTED_PIDS 2>/dev/null
exit $status
