#!/usr/bin/env bash
# Builds the solution and runs the tests. The tests run in a private network namespace with
# multicast on loopback, so that no mDNS traffic leaves this machine.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet restore Galladex.sln
dotnet build Galladex.sln --no-restore
unshare -rn sh -c 'ip link set lo up && ip link set lo multicast on && ip route add 224.0.0.0/4 dev lo && dotnet test tests/Galladex.Tests/Galladex.Tests.csproj --no-build --blame-hang-timeout 5m "$@"' sh "$@"
