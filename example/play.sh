#!/usr/bin/env bash
# The start: builds, starts the stand-in server on loopback, then the game, which reads commands from stdin.
set -u
cd "$(dirname "$0")/.."
port=${PORT:-5055}
dotnet build -v q --nologo example/Example.csproj >&2 && dotnet build -v q --nologo stubs/Server/Server.csproj >&2 || exit 1
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
OPENAI_BASE_URL="http://127.0.0.1:$port/v1" WEB_REQUEST_HOST="http://127.0.0.1:$port" \
  dotnet example/bin/Debug/net10.0/Example.dll
