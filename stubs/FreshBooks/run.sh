#!/bin/bash
# FreshBooks API 2.1 stand-in, foreground, plain HTTP on 127.0.0.1:8705 (TLS front: stubs/tls).
# State lives in a working copy of data.xml (FRESHBOOKS_STUB_DATA, default /tmp/freshbooks-stub.xml), seeded once.
set -e
cd "$(dirname "$0")"
DATA="${FRESHBOOKS_STUB_DATA:-/tmp/freshbooks-stub.xml}"
[ -f bin/FreshBooksStub.exe ] || dotnet build FreshBooksStub.csproj -v q -nologo >/dev/null
[ -f "$DATA" ] || cp data.xml "$DATA"
exec mono bin/FreshBooksStub.exe "$DATA" 8705
