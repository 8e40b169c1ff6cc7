#!/usr/bin/env bash
# Starts the example with what it needs from stubs/: the SQL Server stand-in on port 14330 with a
# new database made from the schema and the sample data, and the device stand-in at /dev/ttyUSB7
# (creating the link needs root). Both end with the example.
set -euo pipefail
cd "$(dirname "$0")/.."
work=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$work"' EXIT
dotnet build examples/Pf12pExample -v q -nologo >/dev/null
gcc -shared -fPIC -o "$work/libptyioctl.so" stubs/ptyioctl.c -ldl
python3 stubs/tds_server.py --port 14330 --db "$work/example.sqlite" \
    --schema 001_DataTier/sql/schema.sql --data 001_DataTier/sql/sample_data.sql > "$work/db.out" &
python3 stubs/pf12_device.py --link /dev/ttyUSB7 --serial 1234 > "$work/device.out" &
until grep -q ready "$work/db.out" && grep -q ready "$work/device.out"; do sleep 0.1; done
LD_PRELOAD="$work/libptyioctl.so" MONO_IOMAP=all mono examples/Pf12pExample/bin/Debug/net48/Pf12pExample.exe
