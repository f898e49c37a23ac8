#!/usr/bin/env bash
# Starts the program as its user runs it here: builds what is missing, then inside isolated.sh
# starts two camera stand-ins on 127.0.0.1 (one with the default master login root/pass, one with
# another password), points MONO_HELP_VIEWER at the help viewer stand-in, runs the program until
# its window closes, and stops the cameras.
set -eu
here="$(cd "$(dirname "$0")" && pwd)"
program="$here/../src/bin/Debug/net48/InstallationMonitor.exe"
camera="$here/Camera/bin/Debug/net48/Camera.exe"

if [ "${INSTALLATION_MONITOR_ISOLATED:-}" != 1 ]; then
    [ -f "$program" ] || dotnet build "$here/../src"
    [ -f "$camera" ] || dotnet build "$here/Camera"
    exec bash "$here/isolated.sh" bash "$here/start.sh" "$@"
fi

mono "$camera" --port 8081 --address 127.0.0.1 --serial 00408C000001 --name Entrance \
    --user root --password pass --inputs 2 --outputs 2 --active-inputs 1 --ptz on \
    --pan -170,170 --tilt -90,0 --dciris on --resolutions 320x240,160x120 --rotations 0,180 \
    --sources 1 &
first=$!
mono "$camera" --port 8082 --address 127.0.0.1 --serial 00408C000002 --name Parking \
    --user root --password secret --inputs 1 --outputs 1 --ptz off --dciris off \
    --resolutions 640x480,320x240 --rotations 0,90,180,270 --sources 2 &
second=$!
trap 'kill $first $second 2>/dev/null' EXIT

export MONO_HELP_VIEWER="$here/helpviewer.sh"
mono "$program" "$@"
