#!/bin/bash
# Shopify Admin API stand-in, foreground, plain HTTP on 127.0.0.1:8704 (TLS front: stubs/tls).
# State lives in a working copy of data.json (SHOPIFY_STUB_DATA, default /tmp/shopify-stub.json), seeded once.
set -e
cd "$(dirname "$0")"
DATA="${SHOPIFY_STUB_DATA:-/tmp/shopify-stub.json}"
[ -f bin/ShopifyStub.exe ] || dotnet build ShopifyStub.csproj -v q -nologo >/dev/null
[ -f "$DATA" ] || cp data.json "$DATA"
exec mono bin/ShopifyStub.exe "$DATA" 8704
