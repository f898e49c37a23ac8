#!/usr/bin/env bash
# Runs CMD... in a network and mount namespace of its own (needs root), so that none of its traffic
# can leave this machine. The namespace holds lo, up with multicast, with 224.0.0.0/4 routed to
# it (this points the program's multicast address 224.0.0.251 at this machine), and a veth pair
# whose end im0 holds 10.77.0.1/24, so that the program sees a normal network. sysfs is mounted
# afresh there so that interface states read true. A virtual display (Xvfb) is started unless
# DISPLAY is set, with a window manager where one is installed.
set -eu

if [ "${INSTALLATION_MONITOR_ISOLATED:-}" != 1 ]; then
    exec env INSTALLATION_MONITOR_ISOLATED=1 unshare -n -m -- bash "$0" "$@"
fi

mount --make-rprivate /
mount -t sysfs sysfs /sys
ip link set lo up
ip link set lo multicast on
ip route add 224.0.0.0/4 dev lo
ip link add im0 type veth peer name im1
ip addr add 10.77.0.1/24 dev im0
ip link set im0 up
ip link set im1 up

if [ -z "${DISPLAY:-}" ]; then
    displayfile=$(mktemp)
    Xvfb -displayfd 3 -screen 0 480x640x24 -nolisten tcp 3>"$displayfile" 2>/dev/null &
    xvfb=$!
    trap 'kill $xvfb 2>/dev/null; rm -f "$displayfile"' EXIT
    for i in $(seq 100); do
        [ -s "$displayfile" ] && break
        sleep 0.1
    done
    export DISPLAY=":$(head -n1 "$displayfile")"
    # A window manager in the manner of the Pocket PC's, where one is installed: each window full
    # screen, with a close button.
    if command -v matchbox-window-manager >/dev/null; then
        matchbox-window-manager -use_titlebar yes >/dev/null 2>&1 &
    fi
fi

status=0
"$@" || status=$?
exit $status
