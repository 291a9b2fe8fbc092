#!/usr/bin/env bash
# Starts the service the way it runs on Linux (as root): puts the shipped settings into the
# settings folder when they are absent, creates the folders the listeners need, then runs it.
set -e
cd "$(dirname "$0")"
SETTINGS=/etc/torrelio-print-agent
mkdir -p "$SETTINGS" /var/spool/cups /var/log/torrelio-print-agent
for f in tool-settings.json settings.json about.json; do
  [ -f "$SETTINGS/$f" ] || cp "003_CalleNix/settings/$f" "$SETTINGS/$f"
done
exec dotnet run --project 003_CalleNix/CalleNix.csproj -- "$@"
