#!/usr/bin/env bash
# Builds everything and runs the tests under Mono; the last line says "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build StadtCAD.sln -nologo -v q || exit 1
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)
# a home of its own keeps the tests' registry settings (Mono keeps the registry in files under ~/.mono) apart from the user's;
# the tests run in the runner's own domain, as Mono can hang while it unloads a second one
HOME=$(mktemp -d) timeout -k 10 900 mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -appdomains denied | tee /tmp/xunit.$$.log
rc=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/xunit.$$.log | {
  read total errors failed skipped || { echo "0 passed, 1 failed"; exit 1; }
  echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
}
rm -f /tmp/xunit.$$.log
exit $rc
