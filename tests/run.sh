#!/bin/bash
# Builds everything and runs all tests under Mono; the local backup server (tests/server/setup.sh) must be running.
cd "$(dirname "$0")/.." || exit 2
dotnet build ValroVia.slnx -nologo -v q -c Debug || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
MONO_IOMAP=all mono "$runner" tests/bin/Debug/net48/BackupAgent.Tests.dll -noshadow -noappdomain -parallel none -xml tests/bin/results.xml "$@"
rc=$?
total=$(grep -o 'total="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
echo "$((total - failed)) passed, ${failed:-0} failed"
exit $rc
