#!/usr/bin/env bash
# 替身：代替集中器程序与 CCO 模块之间的串口线：
# socat 建立一对 pty，程序一端是工作文件夹中的链接 COM1（程序把端口名
# 拼进报告路径，所以端口名中不能含 '/'），另一端（.cco）接 CCO 模块替身
# （stubs/cco/cco_module.py）。ptyshim.so（LD_PRELOAD）让 Mono 的 SerialPort
# 能打开 pty。程序在工作文件夹中运行；程序退出时，socat 和替身
# 随之停止。程序的 PATH 以 stubs/explorer 开头（资源管理器替身）。
#
#   stubs/cable/start.sh <working folder> [program args...]
#   CCO_ARGS="--silent 000000000002" stubs/cable/start.sh /tmp/wf true /tmp/wf/test.ini
#
# 环境变量：CCO_ARGS（替身的附加选项），CCO_LOG（替身的日志文件，每次重新写，
# 默认 <wf>/cco.log），PROGRAM（.exe；默认 src/bin/Debug/net48/SimulatedConcentrator.exe）。
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
repo="$(cd "$here/../.." && pwd)"
[ $# -ge 1 ] || { echo "usage: $0 <working folder> [program args...]" >&2; exit 2; }
wf="$(mkdir -p "$1" && cd "$1" && pwd)"
shift
program="${PROGRAM:-$repo/src/bin/Debug/net48/SimulatedConcentrator.exe}"
ccolog="${CCO_LOG:-$wf/cco.log}"

# shim 只构建一次（其源文件较新时重新构建）。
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
# 等替身占住它那一端后才启动程序（在此之前发出的字节可能丢失）
for _ in $(seq 50); do grep -q "CCO stand-in on" "$ccolog" 2>/dev/null && break; sleep 0.1; done

run=(env PATH="$repo/stubs/explorer:$PATH" LD_PRELOAD="$shim" mono "$program" "$@")
[ -n "${DISPLAY:-}" ] || run=(xvfb-run -a "${run[@]}")
cd "$wf"
status=0
"${run[@]}" || status=$?
exit $status
