#!/usr/bin/env bash
# Builds and starts the program with the search service's stand-in (stubs/search_server.py),
# which it reaches through http_proxy; the stand-in stops when the window closes.
set -e
cd "$(dirname "$0")/.."
port=${PORT:-8123}
dotnet build src -nologo -v q
python3 stubs/search_server.py "$port" &
trap "kill $!" EXIT
sleep 1
http_proxy=http://127.0.0.1:$port MONO_IOMAP=all mono src/bin/Debug/net48/PhotoCatcher.exe
