#!/usr/bin/env bash
# Builds, starts the stand-in sensor from stubs/ and, once it has registered its port, the
# configurator under Mono; the stand-in ends with this script.
set -e
cd "$(dirname "$0")"
cc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
dotnet build stubs/Sensor -v q -nologo
dotnet build src -v q -nologo
export MONO_REGISTRY_PATH="$(mktemp -d)"
coproc SENSOR { exec mono stubs/Sensor/bin/Debug/net48/Sensor.exe; }
read -r port <&"${SENSOR[0]}"
echo "Stand-in sensor on $port"
LD_PRELOAD="$PWD/stubs/ptyserial.so" mono src/bin/Debug/net48/LS_Configurator.exe
