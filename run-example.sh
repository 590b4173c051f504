#!/usr/bin/env bash
# Publishes one example as a Windows program and runs it under wine:
#   ./run-example.sh SharedMemory [rfName] [y200Name]
set -euo pipefail
cd "$(dirname "$0")"
export WINEDEBUG=-all WINEPREFIX="${WINEPREFIX:-$HOME/.wine-dalnebex}"
rid=win-$(case "$(uname -m)" in aarch64|arm64) echo arm64;; *) echo x64;; esac)
example=$1
shift
dotnet publish "examples/$example/$example.csproj" -c Release -r "$rid" --self-contained -o "out/$example" -v quiet -nologo >&2
wine "out/$example/$example.exe" "$@"
