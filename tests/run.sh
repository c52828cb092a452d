#!/bin/bash
# Builds everything and runs all tests under Mono; prints "N passed, N failed" last.
cd "$(dirname "$0")/.."
set -o pipefail
(cd 001_ObnevioConnector && npm ci --no-audit --no-fund --loglevel=error) || exit 1
dotnet build ObnevioConnector.sln -nologo -v:q -clp:ErrorsOnly || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe"
out=$(mktemp)
export MONO_IOMAP=all
xvfb-run -a mono "$runner" tests/ObnevioConnector.Tests/bin/Debug/net48/ObnevioConnector.Tests.dll -noshadow -nocolor 2>&1 | tee "$out"
code=${PIPESTATUS[0]}
awk '/Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+/ {for(i=1;i<=NF;i++){if($i=="Total:")t+=$(i+1);if($i=="Errors:")e+=$(i+1);if($i=="Failed:")f+=$(i+1);if($i=="Skipped:")s+=$(i+1)}} END{printf "%d passed, %d failed, %d skipped\n",t-e-f-s,f+e,s; if(t==0) exit 1}' "$out" || code=1
rm -f "$out"
exit $code
