#!/usr/bin/env bash
# Builds everything and runs every test project under Mono (WinForms tests need a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Program.sln -nologo -v q
status=0
for project in tests/*.Tests; do
    name=$(basename "$project")
    iomap=all
    [ "$name" = DalvoVio.Tests ] && iomap=    # the service reads its script by its literal file name
    MONO_IOMAP=$iomap xvfb-run -a dotnet test "$project" --no-build -nologo || status=1
done
exit $status
