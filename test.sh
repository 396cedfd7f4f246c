#!/usr/bin/env bash
# Builds everything and runs all the tests under Mono; the OpenGL tests need the X server that
# xvfb-run starts.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MELDEREL.sln -nologo -v q
packages="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')"
cd tests/MELDEREL.Tests/bin/Debug/net48
set +e
xvfb-run -a -s "-screen 0 1024x768x24" mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  MELDEREL.Tests.dll -noshadow -appdomains denied | tee /tmp/melderel-tests.log
status=${PIPESTATUS[0]}
set -e
summary="$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/melderel-tests.log | tail -1)"
read -r total errors failed skipped <<<"$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed, ${skipped} skipped"
exit "$status"
