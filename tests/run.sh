#!/bin/sh
# Builds the server and its tests, loads the tests' rows into the database and runs the tests
# under Mono.
set -e
cd "$(dirname "$0")"
dotnet build Server.Tests.csproj -v q -nologo
mysql -uroot < data.sql
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/Debug/net48/Server.Tests.dll "$@"
