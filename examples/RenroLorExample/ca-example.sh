#!/usr/bin/env bash
# Runs RenroLorExample --ca against the CA web service stand-in (stubs/CaServer): starts it on port 443
# with a hosts entry pointing ca.certservice.example at this machine (run as root), trusts its CA in a
# fresh HOME (cert-sync --user), requests a certificate for the address and encrypts a copy of the file
# with a time window of the given seconds; it opens inside the window and is refused after it.
# Usage, after dotnet build Program.sln: bash examples/RenroLorExample/ca-example.sh <email> <file> [seconds]
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
work=$(mktemp -d)
mkdir -p "$work/home/.local/share/myWellemex" "$work/files"
cp "$2" "$work/files/"
coproc CA { exec mono "$root/stubs/CaServer/bin/Debug/net48/CaServer.exe" "$work/ca" --hosts; }
trap 'eval "exec ${CA[1]}>&-"; wait' EXIT
read -r ready <&"${CA[0]}"
echo "CA stand-in: $ready (data in $work/ca)"
HOME=$work/home cert-sync --quiet --user "$work/ca/ca.pem"
HOME=$work/home MONO_REGISTRY_PATH=$work/registry MONO_IOMAP=all \
    mono "$root/examples/RenroLorExample/bin/Debug/net48/RenroLorExample.exe" --ca "$1" example-pin "$work/files/$(basename "$2")" "${3:-10}"
cmp "$2" "$work/files/inside/$(basename "$2")" && echo "opened inside the window: same bytes as $2"
