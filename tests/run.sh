#!/usr/bin/env bash
# Builds and runs the tests. Each game-level test (namespace NorroFen.Tests.Start) starts SvMainGame and
# runs in a test process of its own, as the game does in its own process; the other tests run together.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build NorroFen.sln || exit 1
log=$(mktemp)
status=0
run() { dotnet test "$@" --no-build --logger "console;verbosity=normal" --blame-hang-timeout 5m | tee -a "$log" || status=1; }
run NorroFen.sln --filter "FullyQualifiedName!~NorroFen.Tests.Start"
for test in $(dotnet test tests/NorroFen.Tests --no-build --list-tests | grep -oE "NorroFen\.Tests\.Start\.[A-Za-z0-9_.]+"); do
    run tests/NorroFen.Tests --filter "FullyQualifiedName=$test"
done
passed=$(awk '$1 == "Passed:" { n += $2 } END { print n + 0 }' "$log")
failed=$(awk '$1 == "Failed:" { n += $2 } END { print n + 0 }' "$log")
[ "$status" = 0 ] || [ "$failed" != 0 ] || failed=1
echo "$passed passed, $failed failed"
rm -f "$log"
exit $status
