#!/usr/bin/env bash
# Builds site and tests, starts the site with its stand-ins, runs the tests, stops what it started
# and prints "N passed, N failed".
set -euo pipefail
source "$(dirname "$0")/start.sh"
trap stop_site EXIT
install_missing
build_site
dotnet build "$ROOT/tests/APPAPIServices.Tests/APPAPIServices.Tests.csproj" -nologo -v q -clp:ErrorsOnly
start_site
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  "$ROOT/tests/APPAPIServices.Tests/bin/Debug/net48/APPAPIServices.Tests.dll" -noshadow | tee "$RUN/tests.log"
set -e
summary=$(grep -E 'Total: [0-9]+' "$RUN/tests.log" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ -n "$total" ] && [ "$total" -gt 0 ] && [ "$failed" = 0 ] && [ "$errors" = 0 ]
