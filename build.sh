#!/usr/bin/env bash
# Builds the solution (the two libraries, the launcher, the stand-in service, the examples and the
# tests) and runs the tests under Mono; under xvfb-run when it is installed, for the WinForms tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SyncCloud.sln -c Release -nologo -v q -clp:ErrorsOnly
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb=""
if command -v xvfb-run >/dev/null; then xvfb="xvfb-run -a"; fi
set +e
timeout 900 $xvfb mono "$runner" tests/bin/Release/net48/SyncCloud.Tests.dll -noshadow -noappdomain | tee /tmp/syncloud-tests.log
rc=${PIPESTATUS[0]}
set -e
# The summary as "N passed, N failed" for CI.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/syncloud-tests.log \
  | awk '{ printf "tests: %d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
exit $rc
