#!/usr/bin/env bash
# Builds the program, the stand-in sensor and the tests, then runs the tests under Mono and Xvfb
# with a registry of their own.
set -e
cd "$(dirname "$0")"
cc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
export MONO_REGISTRY_PATH="$(mktemp -d)" LD_PRELOAD="$PWD/stubs/ptyserial.so"
xvfb-run -a dotnet test tests
