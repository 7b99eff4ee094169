#!/bin/sh
# Starts the vendor cloud stand-in (VendorServer) in the foreground on 127.0.0.1:8701.
# Store folder (posted files, PDF task folders): $VENDOR_STORE, default stubs/VendorServer/store.
DIR="$(cd "$(dirname "$0")" && pwd)"
EXE="$DIR/bin/VendorServer.exe"
[ -f "$EXE" ] || dotnet build "$DIR/VendorServer.csproj" -v q -nologo >&2 || exit 1
exec mono "$EXE" "$DIR/data" "${VENDOR_STORE:-$DIR/store}" "${VENDOR_PORT:-8701}"
