#!/usr/bin/env bash
# Runs the example against two device stand-ins (stubs/RoadieLinkDevice: IX on 127.0.0.2, VZX on 127.0.0.3),
# inside a private network namespace with multicast on loopback, so that no mDNS traffic leaves this machine.
# Arguments are handed to the example: [ixHostName] [vzxHostName] [ixModel] [vzxUsername] [vzxPassword]
set -euo pipefail
cd "$(dirname "$0")/.."
if [ "${1:-}" != "--in-namespace" ]; then
    dotnet build examples/Galladex.Example -v q -nologo
    dotnet build stubs/RoadieLinkDevice -v q -nologo
    exec unshare -rn bash "$0" --in-namespace "$@"
fi
shift
ip link set lo up && ip link set lo multicast on && ip route add 224.0.0.0/4 dev lo

tmp=$(mktemp -d)
stub=stubs/RoadieLinkDevice/bin/Debug/net10.0/RoadieLinkDevice.dll
mkfifo "$tmp/ix.in" "$tmp/vzx.in"
dotnet "$stub" --state stubs/RoadieLinkDevice/ix.json --hostname "${1:-ix-demo}" --address 127.0.0.2 < "$tmp/ix.in" > "$tmp/ix.log" 2>&1 &
ix=$!
dotnet "$stub" --state stubs/RoadieLinkDevice/vzx.json --hostname "${2:-vzx-demo}" --address 127.0.0.3 \
    --username "${4:-admin}" --password "${5:-admin}" < "$tmp/vzx.in" > "$tmp/vzx.log" 2>&1 &
vzx=$!
exec 3> "$tmp/ix.in" 4> "$tmp/vzx.in"
trap 'kill $ix $vzx 2> /dev/null; wait $ix $vzx 2> /dev/null; rm -rf "$tmp"' EXIT
until grep -q serving "$tmp/ix.log" && grep -q serving "$tmp/vzx.log"; do sleep 0.2; done

dotnet examples/Galladex.Example/bin/Debug/net10.0/Galladex.Example.dll "$@" > "$tmp/example.log" 2>&1 &
example=$!
tail -f "$tmp/example.log" --pid $example &
until grep -q "Both devices synchronised" "$tmp/example.log" || ! kill -0 $example 2> /dev/null; do sleep 0.2; done
echo 'device/channel/0/name="Stage left"' >&3
echo 'device/zones/0/name="Foyer"' >&4
status=0
wait $example || status=$?
sleep 0.5

echo "--- the IX stand-in ---"
cat "$tmp/ix.log"
echo "--- the VZX stand-in ---"
cat "$tmp/vzx.log"
exit $status
