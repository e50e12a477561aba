#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in on a free loopback port, runs the tests
# under Mono and Xvfb, and prints "N passed, N failed" last.
set -u
cd "$(dirname "$0")/.."
dotnet build FennoTor.Halcon.slnx -v q -nologo && dotnet build stubs/SqlServer -c Release -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }
export AOI_SQL_PORT=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Release/SqlServer.dll --port "$AOI_SQL_PORT" --data "$data" --schema src/Ado/Net/Schema.sql > "$data/server.log" 2>&1 &
server=$!
for i in $(seq 50); do grep -q listening "$data/server.log" 2>/dev/null && break; sleep 0.2; done
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/FennoTor.Halcon.Tests.dll -noshadow -xml "$data/results.xml"
kill $server 2>/dev/null
python3 - "$data/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find("assembly")
    passed, failed = int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", 0))
except Exception:
    passed, failed = 0, 1
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed else 0)
PY
