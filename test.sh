#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono and Xvfb with a registry of
# their own.
set -e
cd "$(dirname "$0")"
export MONO_REGISTRY_PATH="$(mktemp -d)"
xvfb-run -a dotnet test tests
