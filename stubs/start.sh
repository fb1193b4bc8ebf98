#!/usr/bin/env bash
# Builds RemoteTool, starts mosquitto when nothing listens on 127.0.0.1:1883, the cloud and device
# stand-ins, then the program; ends what it started when the program ends.
cd "$(dirname "$0")/.." || exit 1
dotnet build src/RemoteTool.csproj || exit 1
strOut=src/bin/Debug/net48
pids=()
if ! (exec 3<>/dev/tcp/127.0.0.1/1883) 2>/dev/null; then
    mosquitto & pids+=($!)
    sleep 1
fi
python3 stubs/cloud.py & pids+=($!)
setsid bash stubs/device.sh & pids+=(-$!)
grep -q '^url1' "$strOut/Config.data" 2>/dev/null || cp stubs/Config.data "$strOut/"
run=()
[ -n "$DISPLAY" ] || run=(xvfb-run -a)
(cd "$strOut" && MONO_IOMAP=all "${run[@]}" mono RemoteTool.exe)
kill -- "${pids[@]}"
