#!/usr/bin/env bash
# Stand-in for the serial cable between the concentrator program and the CCO module:
# socat makes a pty pair, the program's end is the link COM1 in the working folder (the program
# appends the port name to report paths, so it must not contain '/'), the other end (.cco) goes
# to the CCO module stand-in (stubs/cco/cco_module.py).  ptyshim.so (LD_PRELOAD) lets Mono's
# SerialPort open a pty.  The program runs in the working folder; when it exits, socat and the
# stand-in are stopped.
#
#   stubs/cable/start.sh <working folder> [program args...]
#   CCO_ARGS="--silent 000000000002" stubs/cable/start.sh /tmp/wf true /tmp/wf/test.ini
#
# Environment: CCO_ARGS (extra stand-in options), CCO_LOG (stand-in log file, written anew,
# default <wf>/cco.log), PROGRAM (the .exe; default src/bin/Debug/net48/SimulatedConcentrator.exe).
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
repo="$(cd "$here/../.." && pwd)"
[ $# -ge 1 ] || { echo "usage: $0 <working folder> [program args...]" >&2; exit 2; }
wf="$(mkdir -p "$1" && cd "$1" && pwd)"
shift
program="${PROGRAM:-$repo/src/bin/Debug/net48/SimulatedConcentrator.exe}"
ccolog="${CCO_LOG:-$wf/cco.log}"

# The shim, built once (rebuilt when its source is newer).
shim="${TMPDIR:-/tmp}/simconc-cable/ptyshim.so"
if [ ! -f "$shim" ] || [ "$here/ptyshim.c" -nt "$shim" ]; then
    mkdir -p "$(dirname "$shim")"
    gcc -shared -fPIC -O2 -o "$shim" "$here/ptyshim.c" -ldl
fi

pids=()
cleanup()
{
    for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
    wait 2>/dev/null || true
    rm -f "$wf/COM1" "$wf/.cco"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

rm -f "$wf/COM1" "$wf/.cco"
socat pty,raw,echo=0,link="$wf/COM1" pty,raw,echo=0,link="$wf/.cco" &
pids+=($!)
for _ in $(seq 50); do [ -e "$wf/COM1" ] && [ -e "$wf/.cco" ] && break; sleep 0.1; done
[ -e "$wf/.cco" ] || { echo "socat made no pty pair" >&2; exit 1; }

# shellcheck disable=SC2086
python3 "$repo/stubs/cco/cco_module.py" "$wf/.cco" ${CCO_ARGS:-} 2>"$ccolog" &
pids+=($!)
# start the program only when the stand-in holds its end (bytes sent before that may be lost)
for _ in $(seq 50); do grep -q "CCO stand-in on" "$ccolog" 2>/dev/null && break; sleep 0.1; done

run=(env LD_PRELOAD="$shim" mono "$program" "$@")
[ -n "${DISPLAY:-}" ] || run=(xvfb-run -a "${run[@]}")
cd "$wf"
status=0
"${run[@]}" || status=$?
exit $status
