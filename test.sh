#!/usr/bin/env bash
# Builds the program, the distribution-center stand-in and the tests into bin/ and tests/bin/,
# then runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Tests.dll
