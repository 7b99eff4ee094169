#!/usr/bin/env bash
# Starts (stubs.sh start) or stops (stubs.sh stop) every stand-in server under stubs/*/run.sh, in the background.
# Each listens on 127.0.0.1 only; logs in /tmp/zr-stubs/<name>.log.
set -uo pipefail
here=$(cd "$(dirname "$0")" && pwd)
logs=/tmp/zr-stubs
mkdir -p "$logs"
case "${1:-start}" in
  start)
    for run in "$(dirname "$here")"/stubs/*/run.sh; do
      [ -f "$run" ] || continue
      name=$(basename "$(dirname "$run")")
      setsid bash "$run" >"$logs/$name.log" 2>&1 &
      echo $! >"$logs/$name.pid"
      echo "started $name (log $logs/$name.log)"
    done ;;
  stop)
    for pid in "$logs"/*.pid; do
      [ -f "$pid" ] && kill -- -"$(cat "$pid")" 2>/dev/null; rm -f "$pid"
    done ;;
esac
