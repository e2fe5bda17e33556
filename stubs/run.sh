#!/usr/bin/env bash
# Starts the launcher here as the lobby starts it, against the stand-ins of stubs/: the control and
# package server (server/) on 127.0.0.1 and the game (game/) packed into a .7z.
# Usage: bash stubs/run.sh [--winid=… --token=… --source=…]   (RUN_DIR and PORT may be set)
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
run=${RUN_DIR:-/tmp/dorrivik-run}
port=${PORT:-18086}
args=("$@")
[ ${#args[@]} -gt 0 ] || args=(--winid=1001 --token=token1001 --source=web)

for p in src/DorriVik.csproj stubs/server/Server.csproj stubs/game/Game.csproj; do
  dotnet build -nologo -v q "$root/$p" >/dev/null
done
launcher=$root/src/bin/Debug/net48

mkdir -p "$run/www" "$run/download"
if [ ! -f "$run/www/game.7z" ]; then
  rm -rf "$run/pack" && mkdir -p "$run/pack/autopack/win32"
  cp "$root/stubs/game/bin/Debug/net48/bribedex.exe" "$run/pack/autopack/win32/"
  (cd "$run/pack" && 7zz a -bd "$run/www/game.7z" autopack >/dev/null)
fi
md5=$(md5sum "$run/www/game.7z" | cut -d' ' -f1)
url=http://127.0.0.1:$port
printf '{"URL":"%s/game.7z","MD5":"%s","Must":true}\n' "$url" "$md5" > "$run/www/PackageDownloadInfo.json"
# Kept once it points at this run, so that a second run finds what the first one stored.
grep -qs "$run/download/" "$launcher/configInfo.txt" || cat > "$launcher/configInfo.txt" <<JSON
{
  "localMD5": "",
  "firstDownloadPath": "$run/download/",
  "secondDownloadPath": "$run/download/",
  "localGamePackageName": "",
  "packageDownloadUrl": "$url/PackageDownloadInfo.json",
  "bufferLength": 1048576,
  "isWhiteList": "",
  "intranetDonwloadUrl": "",
  "isFullPackageWhiteList": "False",
  "dotNetDownloadUrl": "",
  "controlServerUrl": "$url/XControl/"
}
JSON

mono "$root/stubs/server/bin/Debug/net48/Server.exe" "$port" "$run/www" > "$run/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1

cd "$launcher"
if [ -n "${DISPLAY:-}" ]; then
  MONO_IOMAP=all mono DorriVik.exe "${args[@]}"
else
  MONO_IOMAP=all xvfb-run -a mono DorriVik.exe "${args[@]}"
fi
sleep 1
echo "== server: $run/server.log"; cat "$run/server.log"
echo "== game: $run/download/game/autopack/win32/bribedex.txt"; cat "$run/download/game/autopack/win32/bribedex.txt" 2>/dev/null; echo
echo "== config.txt"; cat "$run/download/config.txt"; echo
