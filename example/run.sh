#!/usr/bin/env bash
# Starts the example: builds the library and the SQL Server stand-in, puts their assemblies into example/bin,
# makes the example database anew from db/ and the demo data, and serves example/ on http://127.0.0.1:8080.
# Host: Mono's ASP.NET FastCGI server behind lighttpd (Debian's xsp4 4.2 does not start on Debian's Mono 6.8:
# it needs Mono.Security.Protocol.Tls, which that Mono.Security no longer has).
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build src/Enterprise.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
mkdir -p example/bin
cp src/bin/Debug/net48/*.dll stubs/SqlServer/bin/Debug/net48/*.dll example/bin/

# the connection string "system" of example/web.config; demo data: the base test data (tests/data/00_base.sql)
cs=$(sed -n 's/.*name="system".*connectionString="\([^"]*\)".*/\1/p' example/web.config)
# (csharp exits 0 even when the script throws: anything it prints is an error)
if csharp -r:example/bin/SqlServerStandIn.dll -e "
SqlServerStandIn.SqlScript.CreateDatabase(\"$cs\", true);
foreach (string f in new[] { \"db/tables.sql\", \"db/procedures.sql\", \"tests/data/00_base.sql\" }) SqlServerStandIn.SqlScript.Run(\"$cs\", f);" 2>&1 | grep .
then
    exit 1
fi

fastcgi-mono-server4 /applications=/:"$PWD/example" /socket=tcp:127.0.0.1:9080 &
fastcgi=$!
trap 'kill $fastcgi' EXIT
echo "open http://127.0.0.1:8080/Default.ashx?menu=100&bg=500"
lighttpd -D -f example/lighttpd.conf
