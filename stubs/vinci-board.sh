#!/usr/bin/env bash
# Stand-in for the "Vinci" sensor board (a device, not rebuilt): socat makes a pseudo-terminal
# pair, links its terminal end at /dev/serial/by-id/ under a name holding "Vinci", and this
# script writes the lines of FILE (comma-separated integers) to the other end, one line every
# SECONDS (default 0.05), over and over until stopped (Ctrl+C or kill).
# usage: stubs/vinci-board.sh FILE [SECONDS]   (as root: it writes under /dev)
set -euo pipefail
if [ "${1:-}" = --feed ]; then
    while :; do
        while IFS= read -r line; do printf '%s\n' "$line"; sleep "$VINCI_PACE"; done < "$VINCI_LINES"
    done
fi
link=/dev/serial/by-id/usb-Vinci_sensor_board-if00
mkdir -p /dev/serial/by-id
export VINCI_LINES=$(realpath "$1") VINCI_PACE=${2:-0.05}
socat pty,raw,echo=0,link="$link" "EXEC:$(realpath "$0") --feed" &
trap 'kill $! 2>/dev/null; rm -f "$link"' EXIT
trap exit INT TERM
wait
