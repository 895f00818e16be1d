#!/bin/bash
# Starts the tray program on this machine: builds it, then runs quameTor.exe with the event log
# in files under eventlog/ beside it (under xvfb-run when there is no display).
set -e
cd "$(dirname "$0")"
dotnet build 002_quameTor/quameTor.csproj
cd 002_quameTor/bin/Debug/net48
export MONO_EVENTLOG_TYPE=local:$PWD/eventlog
if [ -z "$DISPLAY" ]; then
	exec xvfb-run -a mono quameTor.exe
fi
exec mono quameTor.exe
