#!/usr/bin/env bash
# Runs a command inside a private network namespace with the stand-in printer, so that LAN
# searches (broadcast and multicast) never leave this machine. Needs root.
#   bash stubs/netns.sh COMMAND [ARGS...]
# Outside, first: builds the stand-in printer (a restore needs the registry) and starts CUPS with
# the printers of the spooler file (Mono's PrinterSettings.InstalledPrinters lists CUPS queues).
# Inside: lo, a veth pair whose veth0 holds the PC's address 10.77.0.1/24 and spare addresses
# 10.77.0.10-29 for the boards, a route for multicast, the stand-in printer, then COMMAND.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
export TORNETIA_SPOOLER=${TORNETIA_SPOOLER:-$here/spooler.ini} MONO_IOMAP=all
if [ -z "${TORNETIA_NETNS:-}" ]; then
  dotnet build "$here/StandInPrinter" -nologo -v q
  pgrep -x cupsd >/dev/null || cupsd
  until lpstat -r 2>/dev/null | grep -q "is running"; do sleep 0.2; done
  for printer in $(sed -n '/^\[Printers\]/,/^\[/s/^\([^;=[]*\)=.*/\1/p' "$TORNETIA_SPOOLER"); do
    lpadmin -p "$printer" -E -v socket://127.0.0.1:9100 2>/dev/null
  done
  TORNETIA_NETNS=1 exec unshare --net --mount bash "$0" "$@"
fi
mount -t sysfs sysfs /sys
ip link set lo up
ip link add veth0 type veth peer name veth1
ip addr add 10.77.0.1/24 brd + dev veth0
for n in $(seq 10 29); do ip addr add 10.77.0.$n/24 dev veth0; done
ip link set veth1 up
ip link set veth0 up
ip route add 224.0.0.0/4 dev veth0
mono "$here/StandInPrinter/bin/Debug/net48/StandInPrinter.exe" --model 32 --es01 10.77.0.11,IC123456 \
  --et01 10.77.0.12,00:11:22:33:44:55,ET0001 --wf01 10.77.0.13,00:11:22:33:44:66,WF0001,admin,secret &
printer=$!
export STANDIN_PRINTER_PID=$printer
trap 'kill $printer' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/9100) 2>/dev/null; do sleep 0.2; done
"$@"
