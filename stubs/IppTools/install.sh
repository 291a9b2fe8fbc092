#!/bin/sh
# Stand-in for the product's IPP tool and CUPS notifier (not in this repo): installs
#   torrelio-ipp-tools (+ torrelio-notifier.test) in /usr/lib/torrelio-print-agent/ (0755), the
#     program IppToolsNative runs as "torrelio-ipp-tools register-notifier", and
#   torrelio-notifier as /usr/lib/cups/notifier/torrelio-notifier (0755), the notifier CUPS runs
#     (as lp) for the torrelio-notifier:// subscription; its log is
#     /var/log/torrelio-print-agent/torrelio-notifier.log (root:lp 0660).
# Installs cups-ipp-utils when ipptool is missing. Run as root. "install.sh --remove" cancels the
# subscription and uninstalls.
set -eu
HERE=$(cd "$(dirname "$0")" && pwd)
LIB=/usr/lib/torrelio-print-agent
NOTIFIER=${CUPS_SERVERBIN:-/usr/lib/cups}/notifier/torrelio-notifier
LOG=/var/log/torrelio-print-agent/torrelio-notifier.log

if [ "$(id -u)" != 0 ]; then echo "run as root" >&2; exit 1; fi
if [ "${1:-}" = --remove ]; then
    [ -x "$LIB/torrelio-ipp-tools" ] && "$LIB/torrelio-ipp-tools" unregister-notifier || true
    rm -f "$LIB/torrelio-ipp-tools" "$LIB/torrelio-notifier.test" "$NOTIFIER"
    echo "Removed $LIB/torrelio-ipp-tools, $NOTIFIER"; exit 0
fi
if ! command -v ipptool >/dev/null; then
    apt-get install -y cups-ipp-utils || { apt-get update && apt-get install -y cups-ipp-utils; }
fi
for tool in bash curl od stdbuf ipptool; do
    command -v $tool >/dev/null || { echo "$tool is missing" >&2; exit 1; }
done

install -d -m 0755 "$LIB"
install -o root -g root -m 0755 "$HERE/torrelio-ipp-tools" "$LIB/torrelio-ipp-tools"
install -o root -g root -m 0644 "$HERE/torrelio-notifier.test" "$LIB/torrelio-notifier.test"
install -o root -g root -m 0755 "$HERE/torrelio-notifier" "$NOTIFIER"
mkdir -p "$(dirname "$LOG")"
touch "$LOG"; chown root:lp "$LOG"; chmod 0660 "$LOG"
echo "Installed $LIB/torrelio-ipp-tools, $NOTIFIER (log $LOG)"
