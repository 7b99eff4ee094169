#!/bin/bash
# TLS front (nginx) for the Shopify and FreshBooks stand-ins, foreground, on 127.0.0.1:443.
# Needs stubs/tls/setup.sh (run by scripts/setup.sh) once; runs it when its configuration is missing.
DIR="${STUB_TLS_DIR:-/var/lib/stub-tls}"
[ -f "$DIR/nginx.conf" ] || bash "$(dirname "$0")/setup.sh"
exec nginx -c "$DIR/nginx.conf" -g "daemon off;"
