#!/usr/bin/env bash
# Builds the whole suite and runs every test project under Mono (xunit console runner) inside Xvfb.
# Ends with the line "N passed, N failed"; exits non-zero when a build or a test fails.
set -uo pipefail
here=$(cd "$(dirname "$0")" && pwd)
repo=$(dirname "$here")
cd "$repo"
dotnet build CloudPrinter.sln -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
export MONO_IOMAP=all
export MONO_PATH="$repo/bin"
passed=0; failed=0; status=0
for dll in tests/*/bin/*.Tests.dll; do
  # Each test project runs as a user of a fresh machine: a new HOME (registry, data) set up by setup.sh.
  export HOME=$(mktemp -d /tmp/zr-test-home.XXXXXX)
  export TMPDIR=$HOME
  bash "$here/setup.sh" >/dev/null 2>&1
  (cd "$(dirname "$dll")" && timeout 1200 xvfb-run -a -s "-screen 0 1280x800x24" mono "$runner" "$(basename "$dll")" -noshadow -verbose 2>&1) | tee "$HOME/test.log"
  rc=${PIPESTATUS[0]}
  line=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" "$HOME/test.log" | tail -1)
  if [ -z "$line" ]; then failed=$((failed + 1)); status=1; continue; fi
  total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')
  errors=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
  fails=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
  skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
  passed=$((passed + total - fails - skipped)); failed=$((failed + fails + errors))
  [ $rc -eq 0 ] && [ "$fails" = 0 ] && [ "$errors" = 0 ] || status=1
done
echo "$passed passed, $failed failed"
exit $status
