#!/usr/bin/env bash
# Installs what the tests need when missing, starts mosquitto on 127.0.0.1:1883, runs the tests.
set -e
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v mosquitto >/dev/null || need+=(mosquitto)
command -v mosquitto_pub >/dev/null || need+=(mosquitto-clients)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/1883) 2>/dev/null; then
    mosquitto -d
    sleep 1
fi
MONO_IOMAP=all xvfb-run -a dotnet test tests/RemoteTool.Tests --blame-hang-timeout 2min
