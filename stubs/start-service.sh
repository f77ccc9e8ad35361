#!/bin/bash
# Starts the sync service under mono-service with the stand-ins of stubs/ (not part of the product):
# a socat pty pair with the RS02 remote stand-in on its end B, the sync server stand-in with a small
# data folder, and the Win32_SerialPort list that the WMI stand-in reads, where end A is plugged.
# Everything lives in RUN (default /tmp/bridarel): the service's log SyncService.log, the remote's
# output remote.log, the server's data/. The server runs in the foreground: type a validation code
# there to link a remote. Ctrl-C stops it all.
set -e
cd "$(dirname "$0")/.."
RUN=$(realpath -m "${RUN:-/tmp/bridarel}")
SERIAL=${SERIAL:-RS02-0001}
BIN=bin/Debug/net48
dotnet build BridaRel.sln
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
mkdir -p "$RUN/data"
[ -e "$RUN/data/SerialNumbers.txt" ] || echo "$SERIAL" > "$RUN/data/SerialNumbers.txt"
[ -e "$RUN/data/Firmware.bin" ] || head -c 2500 /dev/urandom > "$RUN/data/Firmware.bin"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
socat pty,raw,echo=0,link="$RUN/A" pty,raw,echo=0,link="$RUN/B" &
while [ ! -e "$RUN/B" ]; do sleep 0.2; done
mono stubs/RS02Remote/$BIN/RS02Remote.exe "$RUN/B" "$SERIAL" "first record" "second record" > "$RUN/remote.log" &
echo "USB\\VID_23FA&PID_1005\\1|RS02 Remote (A)|$RUN/A" > "$RUN/Win32_SerialPort.txt"
rm -f "$RUN/service.lock"
(until (echo > /dev/tcp/127.0.0.1/8733) 2>/dev/null; do sleep 0.5; done
 cd "$RUN" && LD_PRELOAD="$OLDPWD/stubs/ptyshim.so" exec mono-service -d:"$RUN" -l:"$RUN/service.lock" --debug "$OLDPWD/src/BridaRel.SyncService/$BIN/BridaRel.SyncService.exe") &
mono stubs/SyncServer/$BIN/SyncServer.exe "$RUN/data"
