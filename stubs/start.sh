#!/usr/bin/env bash
# Starts the program with its stand-ins: builds, makes the T/H meter's pty pair, starts stubs/Bench on loopback,
# points settings.json beside the program at the stand-ins and runs the program under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build src -v q -nologo
dotnet build stubs/Bench -v q -nologo
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl

run=$(mktemp -d)
# Mono lists /dev/ttyUSB* as serial ports, so the settings dialog shows the stand-in's port when /dev is writable.
app_pty=/dev/ttyUSB-standin
[ -w /dev ] || app_pty=$run/app-sensor
socat pty,raw,echo=0,link="$run/bench-sensor" pty,raw,echo=0,link="$app_pty" &
pids=$!
trap 'kill $pids 2>/dev/null; [ "$app_pty" = /dev/ttyUSB-standin ] && rm -f "$app_pty"; rm -rf "$run"' EXIT
for _ in $(seq 50); do [ -e "$app_pty" ] && [ -e "$run/bench-sensor" ] && break; sleep 0.1; done

export LD_PRELOAD=$PWD/stubs/ptyshim.so VISA_STANDIN=127.0.0.1:15102 MONO_IOMAP=all
bench=(mono stubs/Bench/bin/Debug/net48/Bench.exe --board 15101 --motiv 15100 --gpib 15102 --dmm 22 --ammeter 23 --smu 24)
"${bench[@]}" --settings src/bin/Debug/net48/settings.json --app-sensor "$app_pty"
"${bench[@]}" --sensor "$run/bench-sensor" &
pids="$pids $!"

app=(mono src/bin/Debug/net48/SMU_Auto_Cailbration.exe)
if [ -n "${DISPLAY:-}" ]; then "${app[@]}"; else xvfb-run -a -s "-screen 0 1600x1000x24" "${app[@]}"; fi
