#!/usr/bin/env bash
# build.sh        builds every project of All.slnx
# build.sh test   builds, then runs every test assembly under tests/ with xunit's console runner (Mono, Xvfb)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build All.slnx -nologo -v:q -clp:NoSummary
[ "${1:-}" = test ] || exit 0
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
dlls=$(ls tests/*/bin/Debug/net48/*.Tests.dll)
xvfb-run -a mono "$runner" $dlls -parallel none -noshadow
