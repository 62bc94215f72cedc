#!/usr/bin/env bash
# Builds the whole solution and runs every test project in it.
# Test hosts (FTP, mail, the stand-in servers) are started by the tests themselves;
# an X display is started here when none is set and Xvfb is installed.
set -uo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

if [ -z "${DISPLAY:-}" ] && command -v Xvfb >/dev/null; then
  Xvfb :99 -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
  xvfb_pid=$!
  trap 'kill $xvfb_pid 2>/dev/null' EXIT
  export DISPLAY=:99
  sleep 1
  if command -v openbox >/dev/null; then openbox >/dev/null 2>&1 & fi
fi

dotnet build Automation.sln -c Release -nologo -v q || exit 1
log=$(mktemp)
dotnet test Automation.sln -c Release --no-build -nologo -m:1 --blame-hang-timeout 10m --blame-hang-dump-type none 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
echo "tests: $passed passed, $failed failed"
exit $rc
