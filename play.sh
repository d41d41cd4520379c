#!/usr/bin/env bash
# Starts the game in the stand-in player (stubs/Player), with the promo server's stand-in
# (stubs/promo) served on this machine while it runs. Commands are read from standard input.
set -e
cd "$(dirname "$0")"
port=${PROMO_PORT:-8765}
dotnet build -v q -nologo stubs/Player >/dev/null
python3 -m http.server --bind 127.0.0.1 "$port" --directory stubs/promo >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 0.5
export UNITY_HOSTS="promo.example=127.0.0.1:$port"
dotnet stubs/Player/bin/Debug/net10.0/Player.dll
