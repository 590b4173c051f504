#!/usr/bin/env bash
# Builds every project, publishes the tests as a Windows program and runs them under wine.
set -euo pipefail
cd "$(dirname "$0")"
export WINEDEBUG=-all WINEPREFIX="${WINEPREFIX:-$HOME/.wine-dalnebex}"
rid=win-$(case "$(uname -m)" in aarch64|arm64) echo arm64;; *) echo x64;; esac)
dotnet build dalnebex.slnx -c Release -v quiet -nologo
dotnet publish tests/Tests.csproj -c Release -r "$rid" --self-contained -o out/tests -v quiet -nologo
wine out/tests/Tests.exe "$@"
