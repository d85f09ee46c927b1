#!/usr/bin/env bash
# Starts the program on the stand-ins: the back-office server stand-in on 127.0.0.1:19876 (and the
# file port 19877), then the app on the device stand-in, which reads commands from standard input.
# Usage: bash stubs/start.sh [DATA_FOLDER]   (default ./data; server store in DATA/server, phone in DATA/phone)
set -euo pipefail
top="$(cd "$(dirname "$0")/.." && pwd)"
data="$(mkdir -p "${1:-$top/data}" && cd "${1:-$top/data}" && pwd)"
[ -f "$top/stubs/Device/bin/Debug/Device.exe" ] && [ -f "$top/002_AldatorConnectMobile4/bin/Debug/AldatorConnectMobileForAndroid.dll" ] \
    || dotnet build "$top" >/dev/null
mono "$top/stubs/Server/bin/Debug/AldatorServer.exe" --port 19876 --data "$data/server" >"$data/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 1 100); do [ -f "$data/server/portal.cer" ] && break; sleep 0.2; done
# The phone trusts the server's document-library certificate, as a user-installed certificate.
mkdir -p "$data/phone/system/cacerts" && cp "$data/server/portal.cer" "$data/phone/system/cacerts/"
mono "$top/stubs/Device/bin/Debug/Device.exe" "$top/002_AldatorConnectMobile4/bin/Debug/AldatorConnectMobileForAndroid.dll" "$data/phone"
