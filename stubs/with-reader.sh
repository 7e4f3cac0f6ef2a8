#!/usr/bin/env bash
# Stand-in for the RFID reader: runs COMMAND with the reader stand-in on a
# pseudo-terminal. Builds stubs/pty-serial.so and stubs/ReaderStandIn if needed,
# links two ptys with socat, starts the stand-in on one end, exports the other
# as READER_PORT (the port name to type in the program), runs COMMAND with
# LD_PRELOAD=stubs/pty-serial.so, then stops what it started.
# Usage: stubs/with-reader.sh COMMAND...
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
[ "$stubs/pty-serial.so" -nt "$stubs/pty-serial.c" ] || gcc -shared -fPIC -O2 -o "$stubs/pty-serial.so" "$stubs/pty-serial.c" -ldl
standin="$stubs/ReaderStandIn/bin/Debug/net48/ReaderStandIn.exe"
dotnet build -nologo -v q "$stubs/ReaderStandIn" >&2
dir=$(mktemp -d)
socat pty,raw,echo=0,link="$dir/reader" pty,raw,echo=0,link="$dir/port" &
socat_pid=$!
for _ in $(seq 50); do [ -e "$dir/reader" ] && [ -e "$dir/port" ] && break; sleep 0.1; done
mono "$standin" "$dir/reader" &
standin_pid=$!
export READER_PORT="$dir/port"
echo "reader stand-in: type $READER_PORT as the port name"
rc=0
LD_PRELOAD="$stubs/pty-serial.so" "$@" || rc=$?
kill "$standin_pid" "$socat_pid" 2>/dev/null || true
wait 2>/dev/null || true
rm -rf "$dir"
exit "$rc"
