#!/usr/bin/env bash
# Builds and starts the configurator under Mono.
set -e
cd "$(dirname "$0")"
dotnet build src -v q -nologo
mono src/bin/Debug/net48/LS_Configurator.exe
