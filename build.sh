#!/usr/bin/env bash
# Builds the whole solution and runs the tests (under Mono on Linux).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build QualeBex.sln -c Release
dotnet test tests/QualeBex.Core.Tests/QualeBex.Core.Tests.csproj -c Release --no-build
