#!/bin/sh
# Stand-in for the product's CUPS backend (the program CUPS runs for torrelio:// device URIs), which is
# not in this repo: installs torrelio-backend as /usr/lib/cups/backend/torrelio, the backend CUPS runs
# for the "DeviceURI torrelio://<scheme>/<address>" lines CupsBackendInstaller writes into
# /etc/cups/printers.conf. Run as root. MODE=0700 (default) makes CUPS run it as root; MODE=0755 as lp
# (it works as either: the agent's socket is mode 0777 and the agent, as root, reads the job's data
# file). "install.sh --remove" uninstalls it.
# Needs: bash, curl, jq (Debian: apt-get install curl jq).
set -eu
HERE=$(cd "$(dirname "$0")" && pwd)
BACKEND=${CUPS_SERVERBIN:-/usr/lib/cups}/backend/torrelio
LOG=/var/log/torrelio-print-agent/torrelio-backend.log
MODE=${MODE:-0700}

if [ "$(id -u)" != 0 ]; then echo "run as root" >&2; exit 1; fi
if [ "${1:-}" = --remove ]; then
    rm -f "$BACKEND"; echo "Removed $BACKEND"; exit 0
fi
for tool in bash curl jq; do
    command -v $tool >/dev/null || { echo "$tool is missing: apt-get install -y curl jq" >&2; exit 1; }
done

install -o root -g root -m "$MODE" "$HERE/torrelio-backend" "$BACKEND"
# The log is written by the backend as root (0700) or as lp (0755).
mkdir -p "$(dirname "$LOG")"
touch "$LOG"; chown root:lp "$LOG"; chmod 0660 "$LOG"
echo "Installed $BACKEND (mode $MODE), log $LOG"
