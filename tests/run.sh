#!/bin/bash
# Builds everything and runs all tests under Mono; the local backup server (tests/server/setup.sh) must be running.
cd "$(dirname "$0")/.." || exit 2
dotnet build ValroVia.slnx -nologo -v q -c Debug || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
rm -f tests/bin/results.xml
MONO_IOMAP=all mono "$runner" tests/bin/Debug/net48/BackupAgent.Tests.dll -noshadow -noappdomain -parallel none -xml tests/bin/results.xml "$@"
# judged by the results: Mono may crash in a window's finalizer at shutdown, after the results are written
head=$(grep -o '<assembly [^>]*>' tests/bin/results.xml 2>/dev/null | head -1)
num() { echo "$head" | grep -o " $1=\"[0-9]*\"" | tr -dc 0-9; }
total=$(num total); passed=$(num passed); failed=$(num failed); errors=$(num errors)
echo "${passed:-0} passed, $((${failed:-0} + ${errors:-0})) failed"
[ "${total:-0}" -gt 0 ] && [ "${failed:-1}" = 0 ] && [ "${errors:-1}" = 0 ]
