#!/usr/bin/env bash
# Builds the solution and runs every test under Mono; the last line is "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Concierge.sln -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
# The SQL Server stand-in, on 127.0.0.1,1433 with a fresh data folder, for the tests' databases.
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 "$data" > "$data/server.log" 2>&1 &
server=$!
for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
mono "$runner" tests/bin/Debug/net48/Concierge.Tests.dll -noshadow -xml tests/bin/results.xml
code=$?
kill $server 2>/dev/null
rm -rf "$data"
passed=$(grep -o '<assembly [^>]*' tests/bin/results.xml | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
failed=$(grep -o '<assembly [^>]*' tests/bin/results.xml | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
echo "${passed:-0} passed, ${failed:-1} failed"
[ "$code" -eq 0 ] && [ "${failed:-1}" -eq 0 ]
