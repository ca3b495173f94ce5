#!/usr/bin/env bash
# Builds and runs the tests. Each game-level test (namespace NorroFen.Tests.Start) starts SvMainGame and
# runs in a test process of its own, as the game does in its own process; the other tests run together.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build NorroFen.sln || exit 1
failed=0
dotnet test NorroFen.sln --no-build --filter "FullyQualifiedName!~NorroFen.Tests.Start" || failed=1
for test in $(dotnet test tests/NorroFen.Tests --no-build --list-tests | grep -oE "NorroFen\.Tests\.Start\.[A-Za-z0-9_.]+"); do
    dotnet test tests/NorroFen.Tests --no-build --filter "FullyQualifiedName=$test" --logger "console;verbosity=normal" --blame-hang-timeout 5m || failed=1
done
exit $failed
