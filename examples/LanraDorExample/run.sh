#!/usr/bin/env bash
# Runs LanraDorExample under xvfb-run: registers InstallPath as the installer would (Mono's
# registry under $MONO_REGISTRY_PATH; the engine stand-in is in <InstallPath>/x64), gives the
# engine stand-in a connected token with PIN 1234 and prints its log.
# Usage: bash examples/LanraDorExample/run.sh [PIN to type]   (build first: dotnet build Program.sln)
set -euo pipefail
bin="$(cd "$(dirname "$0")" && pwd)/bin/Debug/net48"
state=$(mktemp -d)
export HOME=$state/home MONO_REGISTRY_PATH=$state/registry ENGINE_STANDIN_DIR=$state/engine MONO_IOMAP=all LANG=C.UTF-8
mkdir -p "$HOME" "$ENGINE_STANDIN_DIR" "$MONO_REGISTRY_PATH/LocalMachine/software/mytalkey/talkey"
echo "<values><value name=\"InstallPath\" type=\"string\">$bin</value></values>" \
    > "$MONO_REGISTRY_PATH/LocalMachine/software/mytalkey/talkey/values.xml"
echo 1234 > "$ENGINE_STANDIN_DIR/token"
xvfb-run -a mono "$bin/LanraDorExample.exe" "$@" || echo "exit code $?"
echo "--- engine.log"; cat "$ENGINE_STANDIN_DIR/engine.log" 2>/dev/null || true
rm -rf "$state"
