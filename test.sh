#!/usr/bin/env bash
# Installs what a new Debian machine lacks (mono-complete, xvfb, openbox), builds, and runs all tests under
# Mono on Xvfb. Prints "N passed, N failed" last; exits non-zero when a test fails.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v openbox >/dev/null; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb openbox
fi
dotnet build tests/BlueShell.Tests.csproj -nologo -v q
[ -e /proc/asound/cards ] || export ALSA_CONFIG_PATH="$PWD/stubs/alsa-null.conf"
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
rc=0
TZ=Europe/Berlin MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" \
  mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/BlueShell.Tests.dll \
  -xml tests/bin/results.xml || rc=$?
passed=$(grep -o 'passed="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
