#!/usr/bin/env bash
# Builds the CVT Manager and the stand-in servers, starts the name server and the multicast source
# (stubs/) on the ports of src/CVT_Multicast_Manager.ini, then runs the manager under Mono; the
# stand-ins are stopped when the manager exits.
set -e
cd "$(dirname "$0")"
for p in src/CvtManager.csproj stubs/NameServer/NameServer.csproj stubs/MulticastSource/MulticastSource.csproj; do
  dotnet build -nologo -v q "$p" >/dev/null
done
ini=src/CVT_Multicast_Manager.ini
run=src/bin/Debug/net48
# lpINIfile is a Windows path; on Linux Mono reads it as one file of that literal name in the working directory.
cp "$ini" "$run/C:\\ELRONEX\\Default\\Services\\Bin\\CVT_Multicast_Manager.ini"
mono stubs/NameServer/bin/Debug/net48/NameServer.exe "$(sed -n 's/^tcpip_port=//p' $ini)" stubs/tags.txt &
names=$!
mono stubs/MulticastSource/bin/Debug/net48/MulticastSource.exe 234.55.66.77 "$(sed -n 's/^multicast_port=//p' $ini)" stubs/values.txt &
source=$!
trap 'kill $names $source 2>/dev/null' EXIT
cd "$run"
if [ -n "$DISPLAY" ]; then mono CvtManager.exe; else xvfb-run -a mono CvtManager.exe; fi
