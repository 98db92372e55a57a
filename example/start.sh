#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1 (HTTP 5080, DNS 5053), points the app at it and at the device recording, runs the
# example (the phone) with this script's arguments and stdin, and stops the server again.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p out
dotnet build stubs/Server/Server.csproj -nologo -v q -clp:ErrorsOnly
dotnet build example/Example.csproj -nologo -v q -clp:ErrorsOnly
port=${SOLSAVEL_SERVER_PORT:-5080} dns=${SOLSAVEL_DNS_PORT:-5053}
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:$port --dns-port $dns >out/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 150); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
export SOLSAVEL_API_URL=http://127.0.0.1:$port/app/ SOLSAVEL_DNS_SERVER=127.0.0.1:$dns
export SOLSAVEL_DATA_DIR="${SOLSAVEL_DATA_DIR:-$PWD/out/example-data}"
export SOLSAVEL_DEVICE_RECORDING="${SOLSAVEL_DEVICE_RECORDING:-$PWD/stubs/Plugin.BLE/recordings/sample-square.txt}"
dotnet example/bin/Debug/net10.0/SolsaVel.Example.dll "$@"
