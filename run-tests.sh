#!/usr/bin/env bash
# Builds every project, publishes the tests as a Windows program and runs them under wine.
# Each test method runs in a process of its own: under wine the xunit runner can hang on the test
# after a failed one, and one process a test keeps every result.
set -euo pipefail
cd "$(dirname "$0")"
export WINEDEBUG=-all WINEPREFIX="${WINEPREFIX:-$HOME/.wine-dalnebex}"
# Under wine the runtime's write-xor-execute mapping of emitted code ends a test process with
# "Internal CLR error 0x80131506" when a garbage collection finalizes it; without it, none.
export DOTNET_EnableWriteXorExecute=0
rid=win-$(case "$(uname -m)" in aarch64|arm64) echo arm64;; *) echo x64;; esac)
dotnet build dalnebex.slnx -c Release -v quiet -nologo
dotnet publish tests/Tests.csproj -c Release -r "$rid" --self-contained -o out/tests -v quiet -nologo
total=0
failed=0
for test in $(wine out/tests/Tests.exe -list methods -noLogo | tr -d '\r' | grep "${1:-.}"); do
    total=$((total + 1))
    if timeout 120 wine out/tests/Tests.exe -noLogo -method "$test" > out/test.log 2>&1; then
        echo "  PASS $test"
    else
        failed=$((failed + 1))
        echo "  FAIL $test"
        cat out/test.log
    fi
done
echo "=== TEST EXECUTION SUMMARY ==="
echo "   Tests  Total: $total, Errors: 0, Failed: $failed, Skipped: 0, Not Run: 0"
[ "$failed" -eq 0 ]
