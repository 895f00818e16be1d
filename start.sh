#!/bin/bash
# Starts the tray program on this machine: builds it, starts the stand-ins from stubs/ in the
# background and points the settings at them, then runs quameTor.exe with the event log in files
# under eventlog/ beside it (under xvfb-run when there is no display).
set -e
cd "$(dirname "$0")"
STUBS=$PWD/stubs
dotnet build quameTor/quameTor.csproj
cd quameTor/bin/Debug/net48
export MONO_EVENTLOG_TYPE=local:$PWD/eventlog
trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 "$STUBS/daytime.py" &
python3 "$STUBS/reportservice.py" 8731 "$PWD/reports.log" &
sed -i 's|<add key="ReportErrorsUrl" value="[^"]*"|<add key="ReportErrorsUrl" value="http://localhost:8731/reporterror.asmx"|' dorvedorTime.exe.config
printf '<settings>\n\t<ServerCount>1</ServerCount>\n\t<Server01>localhost</Server01>\n</settings>\n' > ServerList.xml
if [ -z "$DISPLAY" ]; then
	xvfb-run -a mono quameTor.exe
else
	mono quameTor.exe
fi
