#!/usr/bin/env bash
# Starts the game: builds it, puts the cmd/netsh/findstr stand-ins on PATH, starts the contest
# server's stand-in on 127.0.0.1:18080 and runs the host, which reads commands from standard input.
# Usage: ./start.sh [SceneName]
set -e
cd "$(dirname "$0")"
export PATH="$PWD/stubs/bin:$PATH"
dotnet build example/Example.csproj -v q -nologo > /dev/null
dotnet build stubs/contest-server/ContestServer.csproj -v q -nologo > /dev/null
dotnet stubs/contest-server/bin/Debug/net10.0/ContestServer.dll 18080 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
dotnet example/bin/Debug/net10.0/Example.dll "$@"
