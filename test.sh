#!/usr/bin/env bash
# Builds the tests and runs them under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Cashiering.Tests.csproj -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Release/net48/Cashiering.Tests.dll -noshadow
