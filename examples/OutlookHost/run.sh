#!/usr/bin/env bash
# Runs OutlookHost under xvfb-run on a mailbox folder: registers InstallPath as the installer
# would (Mono's registry, the machine's and the user's, under $MONO_REGISTRY_PATH, default: a new
# folder; the engine stand-in is in <InstallPath>/x64), keeps the engine stand-in's state in
# $ENGINE_STANDIN_DIR (default: a new folder with a connected token, PIN 1234) and prints its log.
# Usage: bash examples/OutlookHost/run.sh --mailbox DIR --account ADDRESS [options] ACTION...
#        (build first: dotnet build Program.sln; see Program.cs for the actions)
set -euo pipefail
bin="$(cd "$(dirname "$0")" && pwd)/bin/Debug/net48"
state=$(mktemp -d)
if [ -z "${ENGINE_STANDIN_DIR:-}" ]; then
    export ENGINE_STANDIN_DIR=$state/engine
    mkdir -p "$ENGINE_STANDIN_DIR" && echo 1234 > "$ENGINE_STANDIN_DIR/token"
fi
export HOME=$state/home MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$state/registry} MONO_IOMAP=all LANG=C.UTF-8
for key in mywellemex/wellemex mytalkey/talkey; do
    mkdir -p "$HOME/.mono" "$MONO_REGISTRY_PATH/LocalMachine/software/$key"
    echo "<values><value name=\"InstallPath\" type=\"string\">$bin</value></values>" \
        > "$MONO_REGISTRY_PATH/LocalMachine/software/$key/values.xml"
done
ln -s "$MONO_REGISTRY_PATH" "$HOME/.mono/registry"
xvfb-run -a mono "$bin/OutlookHost.exe" "$@" || echo "exit code $?"
echo "--- engine.log"; cat "$ENGINE_STANDIN_DIR/engine.log" 2>/dev/null || true
rm -rf "$state"
