#!/usr/bin/env bash
# Starts BlueShell under Mono (see README): the BLE stand-in on a fresh copy of stubs/loggers, the web stand-in
# on 127.0.0.1:${WEBPORT:-8931} (newest version: $NEWEST_VERSION), blueshell.ini and data/ in the working
# directory. Without a DISPLAY the program runs on Xvfb.
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${WEBPORT:-8931}
dotnet build "$here/src/BlueShell.csproj" -nologo -v q >/dev/null
dotnet build "$here/stubs/WebStandIn/WebStandIn.csproj" -nologo -v q >/dev/null
export BLUESHELL_LOGGERS=$(mktemp -d)/loggers
cp -r "$here/stubs/loggers" "$BLUESHELL_LOGGERS"
echo "Loggers: $BLUESHELL_LOGGERS"
mono "$here/stubs/WebStandIn/bin/Debug/net48/WebStandIn.exe" "$port" "${NEWEST_VERSION:-}" &
web=$!
trap 'kill $web' EXIT
grep -qs "^WebWorker" blueshell.ini || printf 'WebWorker\thttp://127.0.0.1:%s/blueworker.php\n' "$port" >> blueshell.ini
export MONO_IOMAP=all
[ -e /proc/asound/cards ] || export ALSA_CONFIG_PATH="$here/stubs/alsa-null.conf"
exe="$here/src/bin/Debug/net48/BlueShell.exe"
# A restart from Setup is a new process: wait for it too.
run="mono '$exe'; while pgrep -f '^[^ ]*mono $exe' >/dev/null; do sleep 1; done"
if [ -n "${DISPLAY:-}" ]; then
  bash -c "$run"
else
  # openbox: a window manager, so that the main window gets activated (update check at first activation)
  xvfb-run -a -s "-screen 0 1280x1024x24" bash -c "(openbox >/dev/null 2>&1 &); $run"
fi
