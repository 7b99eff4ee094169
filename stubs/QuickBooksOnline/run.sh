#!/bin/sh
# QuickBooks Online stand-in on http://127.0.0.1:8702/ (foreground).
# Company data file: $QBO_STUB_DATA (default ~/.qbo-stub/company.xml, seeded from company.xml here).
# Edit that file while it runs: added/changed entities get LastUpdatedTime=now, removed ones are reported deleted.
# curl http://127.0.0.1:8702/stub/unauthorized?on=1 makes every API call answer 401 (on=0 ends it).
cd "$(dirname "$0")"
DATA="${QBO_STUB_DATA:-$HOME/.qbo-stub/company.xml}"
mkdir -p "$(dirname "$DATA")"
[ -f "$DATA" ] || cp company.xml "$DATA"
dotnet build -v q -nologo QuickBooksOnline.csproj >/dev/null || exit 1
exec mono bin/QuickBooksOnline.exe "$DATA" "${QBO_STUB_PORT:-8702}"
