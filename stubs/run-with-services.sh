#!/usr/bin/env bash
# Starts the stand-in for the outside services (OpenSubtitles, subtitles.io, the program's backend,
# stubs/Services) on a free port, points the program at it and runs the program.
#   stubs/run-with-services.sh <catalogueDir> [videos or folders...]
# Port: $SERVICES_PORT, else 8787 (the next free one when taken). The services stop when the program exits.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
catalogue="${1:?usage: $0 <catalogueDir> [videos or folders...]}"
shift
port="${SERVICES_PORT:-8787}"
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done

dotnet build "$root/stubs/Services/Services.csproj" -nologo -v q -clp:NoSummary >&2
dotnet build "$root/Subtitles/Subtitles.csproj" -nologo -v q -clp:NoSummary >&2
log="$(mktemp)"
dotnet "$root/stubs/Services/bin/Debug/net10.0/Services.dll" "$port" "$catalogue" >"$log" 2>&1 &
services=$!
trap 'kill $services 2>/dev/null; rm -f "$log"' EXIT
for _ in $(seq 100); do
    grep -q "^listening on" "$log" && break
    kill -0 $services 2>/dev/null || { cat "$log" >&2; exit 1; }
    sleep 0.2
done
grep -q "^listening on" "$log" || { echo "services did not start" >&2; exit 1; }
tail -n +1 -f --pid=$services "$log" | sed -u 's/^/[services] /' >&2 &

export SUBTITLES_API_URL="http://127.0.0.1:$port/api/"
export OPENSUBTITLES_URL="http://127.0.0.1:$port/xml-rpc"
export SUBTITLESIO_URL="http://127.0.0.1:$port/sio/api/v2"
dotnet "$root/Subtitles/bin/Debug/Subtitles.app/Contents/MonoBundle/Subtitles.dll" "$@"
