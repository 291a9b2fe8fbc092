#!/usr/bin/env bash
# The public print server of the virtual-queue tests: a second agent, on this machine, in a network
# namespace and a mount namespace that this script makes. The agent already running on the machine
# (the in-process one of the tests, or ./run-service.sh) is the user station that maps its queues.
#
#   tests/public-server.sh up     # as root: starts it and makes it a public server; prints its address
#   tests/public-server.sh down   # stops every process in the namespace and removes the namespaces
#   tests/public-server.sh token  # prints an Admin token of its admin API (https://10.200.16.2:6571/api/v1/...)
#   tests/public-server.sh curl ARGS...  # curl on the public server's own machine (in the namespaces)
#
# In the namespaces (network namespace callenix-pub, veth pair 10.200.16.1/30 on this side,
# 10.200.16.2/30 inside; traffic only there and to loopback):
#   - its own settings, work and log folders, CUPS configuration, spool and run folders: folders of
#     $STATE bound over /etc/torrelio-print-agent, /var/lib/torrelio-print-agent,
#     /var/log/torrelio-print-agent, /etc/cups, /var/spool/cups (the agent's socket), /run/cups,
#     /var/cache/cups and /var/log/cups, and this tree's CUPS backend stand-in over the installed one
#     (/usr/lib/cups/backend/torrelio);
#   - its own cupsd with the queue testq on its own test printer (127.0.0.1:9100 of the namespace,
#     writing to $STATE/testq.out), routed through the agent's CUPS backend as on the station;
#   - its own PostgreSQL instance (user postgres, password postgres) on 127.0.0.1 and 10.200.16.2;
#   - the agent, started by ./run-service.sh. Through its admin API, as an administrator does, it is
#     given the database settings (PUT database-settings) and its public address
#     (https://10.200.16.2:6564, agent setting PublicAddress), with a debug log; it is then restarted
#     so that DbMigrationService creates the public server's tables.
# Needs what .ci/run installs (CUPS, PostgreSQL, the CUPS backend stand-in, curl, jq, dotnet).
set -Eeuo pipefail
cd "$(dirname "$0")/.."
REPO=$(pwd)

NS=callenix-pub
HOST_IF=cnxpub0 NS_IF=cnxpub1
HOST_ADDR=10.200.16.1 NS_ADDR=10.200.16.2
STATE=/var/lib/callenix-public-server
PG=$(ls /usr/lib/postgresql | sort -n | tail -1)
PGBIN=/usr/lib/postgresql/$PG/bin
BOUND="/etc/torrelio-print-agent /var/lib/torrelio-print-agent /var/log/torrelio-print-agent /etc/cups /var/spool/cups /run/cups /var/cache/cups /var/log/cups"

[ "$(id -u)" = 0 ] || { echo "run as root" >&2; exit 1; }

# in_ns COMMAND...: runs a command in the network and mount namespaces.
in_ns() { nsenter -t "$(cat "$STATE/holder.pid")" -m -n -- "$@"; }
# start NAME COMMAND...: starts a daemon in the namespaces in a session of its own, log $STATE/NAME.log.
start() {
  local name=$1; shift
  setsid nsenter -t "$(cat "$STATE/holder.pid")" -m -n -- "$@" >"$STATE/$name.log" 2>&1 </dev/null &
  echo $! >"$STATE/$name.pid"
}
stop() { # NAME: ends the daemon's session, TERM first
  local pid; pid=$(cat "$STATE/$1.pid" 2>/dev/null) || return 0
  kill -TERM -- -"$pid" 2>/dev/null || true
  for _ in $(seq 40); do kill -0 -- -"$pid" 2>/dev/null || break; sleep 0.5; done
  kill -KILL -- -"$pid" 2>/dev/null || true
  rm -f "$STATE/$1.pid"
}
wait_for() { # SECONDS WHAT COMMAND...
  local seconds=$1 what=$2; shift 2
  for _ in $(seq "$seconds"); do "$@" >/dev/null 2>&1 && return 0; sleep 1; done
  echo "public server: $what did not come up in ${seconds}s" >&2; return 1
}

ADMIN=https://$NS_ADDR:6571/api/v1
# An Admin token: the agent gives it only to its own machine, so it is asked for in the namespace.
token() {
  local secret
  secret=$(jq -rn --arg s "$(cat "$STATE/etc-torrelio/.jwt-secret")" '$s|@uri')
  in_ns curl -sfk -X POST -H 'Content-Length: 0' "https://127.0.0.1:6571/api/v1/admin/token?secret=$secret"
}
admin() { # METHOD PATH [JSON]: a call to the public server's admin API
  curl -sfk -X "$1" -H "Authorization: Bearer $(token)" -H 'Content-Type: application/json' \
    ${3:+--data-binary "$3"} "$ADMIN/$2"
}

start_agent() {
  # The build is the one the host made; no compiler server or build node outlives the start.
  start agent env MSBUILDDISABLENODEREUSE=1 UseSharedCompilation=false DOTNET_CLI_TELEMETRY_OPTOUT=1 "$REPO/run-service.sh"
  wait_for 300 "the agent's admin API" curl -sk -o /dev/null "https://$NS_ADDR:6571/"
}

# The agent rewrites the queues' device URIs in printers.conf when it starts; with no systemd to
# restart CUPS, cupsd is told to reload them, as on the station. Should cupsd have written its own
# printers.conf over the agent's first, the agent is started again.
routed() { in_ns lpstat -v testq | grep -q torrelio://; }
route_testq() {
  for _ in 1 2 3; do
    if wait_for 60 "the agent's device URIs" grep -q 'DeviceURI torrelio://' "$STATE/etc-cups/printers.conf"; then
      kill -HUP "$(cat "$STATE/cupsd.pid")"
      wait_for 20 "testq through the agent" routed && return 0
    fi
    stop agent; start_agent
  done
  return 1
}

down() {
  if [ -f "$STATE/holder.pid" ]; then
    stop agent
    for name in postgres printer cupsd; do stop $name; done
  fi
  # Anything left in the network namespace was started by this script.
  if ip netns list | grep -qw "$NS"; then
    for pid in $(ip netns pids "$NS"); do kill -TERM "$pid" 2>/dev/null || true; done
    sleep 1
    for pid in $(ip netns pids "$NS"); do kill -KILL "$pid" 2>/dev/null || true; done
    ip netns del "$NS"
  fi
  ip link del "$HOST_IF" 2>/dev/null || true
  [ -f "$STATE/agent.log" ] && cp "$STATE/agent.log" /tmp/public-server-agent.log
  rm -rf "$STATE"
}

up() {
  down
  trap 'trap - ERR; echo "public server: up failed; logs in $STATE:" >&2; tail -n 20 "$STATE"/*.log >&2 || true; down; exit 1' ERR
  for tool in ip nsenter unshare cupsd curl jq dotnet; do
    command -v $tool >/dev/null || { echo "$tool is missing" >&2; exit 1; }
  done
  [ -x /usr/lib/cups/backend/torrelio ] || { echo "the CUPS backend stand-in is not installed (stubs/CupsBackend/install.sh)" >&2; exit 1; }
  dotnet build 003_CalleNix/CalleNix.csproj -v quiet --nologo >/dev/null

  # The folders bound over the agent's and CUPS's own.
  mkdir -p "$STATE"/{etc-torrelio,lib-torrelio,log-torrelio,etc-cups/ppd,etc-cups/ssl,cache-cups,log-cups,pgsock}
  install -d -m 0710 -g lp "$STATE/spool-cups"; install -d -m 1770 -g lp "$STATE/spool-cups/tmp"
  install -d -m 0755 -g lp "$STATE/run-cups"; install -d -m 0770 -g lp "$STATE/cache-cups"
  cp /etc/cups/cupsd.conf /etc/cups/cups-files.conf /etc/cups/raw.* "$STATE/etc-cups/"
  grep -q '^DirtyCleanInterval 0' "$STATE/etc-cups/cupsd.conf" || echo 'DirtyCleanInterval 0' >>"$STATE/etc-cups/cupsd.conf"
  for dir in $BOUND; do mkdir -p "$dir"; done
  # This tree's CUPS backend stand-in, as install.sh installs it.
  install -m 0700 stubs/CupsBackend/torrelio-backend "$STATE/torrelio-backend"

  # The network namespace, and a mount namespace inside it held by a sleeping process.
  ip netns add "$NS"
  ip link add "$HOST_IF" type veth peer name "$NS_IF" netns "$NS"
  ip addr add "$HOST_ADDR/30" dev "$HOST_IF"; ip link set "$HOST_IF" up
  ip -n "$NS" addr add "$NS_ADDR/30" dev "$NS_IF"
  ip -n "$NS" link set "$NS_IF" up; ip -n "$NS" link set lo up
  setsid ip netns exec "$NS" unshare -m --propagation private bash -c '
    state=$1; shift
    for pair in "$@"; do mount --bind "$state/${pair%%=*}" "${pair#*=}"; done
    touch "$state/mounted"; exec sleep infinity' bash "$STATE" \
    etc-torrelio=/etc/torrelio-print-agent lib-torrelio=/var/lib/torrelio-print-agent \
    log-torrelio=/var/log/torrelio-print-agent etc-cups=/etc/cups spool-cups=/var/spool/cups \
    run-cups=/run/cups cache-cups=/var/cache/cups log-cups=/var/log/cups \
    torrelio-backend=/usr/lib/cups/backend/torrelio </dev/null >/dev/null 2>&1 &
  echo $! >"$STATE/holder.pid"
  wait_for 10 "the mount namespace" test -f "$STATE/mounted"

  # CUPS and the test queue on the namespace's test printer.
  start cupsd cupsd -f
  wait_for 30 cupsd in_ns lpstat -r
  start printer python3 "$REPO/stubs/CupsBackend/test-printer.py" 9100 "$STATE/testq.out"
  in_ns lpadmin -p testq -E -v socket://127.0.0.1:9100
  wait_for 30 "the queue testq" grep -q '<Printer testq>' "$STATE/etc-cups/printers.conf"

  # PostgreSQL, password postgres.
  install -d -m 0700 -o postgres "$STATE/pg"; chown postgres "$STATE/pgsock"
  echo postgres >"$STATE/pgpass"; chown postgres "$STATE/pgpass"
  runuser -u postgres -- "$PGBIN/initdb" -D "$STATE/pg" -U postgres --auth-local=trust --auth-host=scram-sha-256 \
    --pwfile="$STATE/pgpass" >"$STATE/initdb.log"
  echo "host all all $NS_ADDR/30 scram-sha-256" >>"$STATE/pg/pg_hba.conf"
  start postgres runuser -u postgres -- "$PGBIN/postgres" -D "$STATE/pg" -k "$STATE/pgsock" -p 5432 \
    -c "listen_addresses=127.0.0.1,$NS_ADDR"
  wait_for 30 PostgreSQL in_ns "$PGBIN/pg_isready" -q -h 127.0.0.1 -p 5432

  # The agent, then made a public server through its admin API and restarted.
  start_agent
  admin PUT admin/database-settings '{"Host": "127.0.0.1", "Port": 5432, "Name": "postgres", "Username": "postgres", "Password": "postgres"}' >/dev/null
  admin POST admin/agent-settings "{\"Key\": \"PublicAddress\", \"Value\": \"https://$NS_ADDR:6564\"}" >/dev/null
  admin PUT admin/tool-settings "$(admin GET admin/tool-settings | jq -c '.traceLevel = 1')" >/dev/null
  stop agent
  start_agent
  wait_for 120 "the public server's database" admin GET virtual-queues
  route_testq
  echo "public server up: admin API $ADMIN, public API https://$NS_ADDR:6564, state $STATE"
}

case ${1:-} in
  up) up ;;
  down) down ;;
  token) token ;;
  curl) shift; in_ns curl "$@" ;;
  *) echo "usage: $0 up|down|token" >&2; exit 2 ;;
esac
