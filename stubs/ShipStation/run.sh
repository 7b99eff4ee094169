#!/bin/sh
# ShipStation API stand-in on http://127.0.0.1:8703/ (foreground).
# Data file: $SST_STUB_DATA (default ~/.shipstation-stub/data.json, seeded from data.json here): apiKey/apiSecret
# (Basic auth), tags, orders, customers, warehouses, shipments. Edit it while it runs: an added or changed order
# gets modifyDate = now (Pacific time), as ShipStation does.
cd "$(dirname "$0")"
DATA="${SST_STUB_DATA:-$HOME/.shipstation-stub/data.json}"
mkdir -p "$(dirname "$DATA")"
[ -f "$DATA" ] || cp data.json "$DATA"
dotnet build -v q -nologo ShipStation.csproj >/dev/null || exit 1
exec mono bin/ShipStationStandIn.exe "$DATA" "${SST_STUB_PREFIX:-http://127.0.0.1:8703/}"
