#!/bin/bash
# TLS front for the Shopify and FreshBooks stand-ins, run as root by scripts/setup.sh.
# The code calls fixed hosts https://<shop>.myshopify.com and https://<shop>.freshbooks.com; as DNS and
# certificates do on a user's machine, this maps the stand-ins' shop host names to 127.0.0.1 (/etc/hosts),
# makes a local certificate authority trusted by the machine and by Mono (update-ca-certificates, cert-sync),
# and writes an nginx configuration serving TLS on 127.0.0.1:443 that routes by host name to the plain
# HTTP stand-ins (Shopify 127.0.0.1:8704, FreshBooks 127.0.0.1:8705). stubs/tls/run.sh starts it.
set -e
SHOPIFY_HOST="${SHOPIFY_HOST:-demo-shop.myshopify.com}"
FB_HOST="${FB_HOST:-demo-books.freshbooks.com}"
DIR="${STUB_TLS_DIR:-/var/lib/stub-tls}"
mkdir -p "$DIR"
cd "$DIR"

if ! command -v nginx >/dev/null; then
	apt-get update -q
	apt-get install -y -q nginx-light
fi

if [ ! -f ca.crt ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout ca.key -out ca.crt \
		-subj "/CN=Stand-in Local Authority" \
		-addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
fi
if [ ! -f server.crt ] || ! openssl x509 -in server.crt -noout -ext subjectAltName | grep -q "$SHOPIFY_HOST" \
	|| ! openssl x509 -in server.crt -noout -ext subjectAltName | grep -q "$FB_HOST"; then
	printf "subjectAltName=DNS:%s,DNS:%s,DNS:*.myshopify.com,DNS:*.freshbooks.com\nextendedKeyUsage=serverAuth\n" \
		"$SHOPIFY_HOST" "$FB_HOST" > server.ext
	openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=$SHOPIFY_HOST" 2>/dev/null
	openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 825 -extfile server.ext -out server.crt 2>/dev/null
fi

# Trust: the machine's store, then Mono's (cert-sync reads the machine bundle).
cp ca.crt /usr/local/share/ca-certificates/stub-tls-ca.crt
update-ca-certificates >/dev/null 2>&1
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null

for h in "$SHOPIFY_HOST" "$FB_HOST"; do
	grep -qE "^127\.0\.0\.1[[:space:]].*\b$h\b" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done

mkdir -p "$DIR/tmp"
cat > nginx.conf <<CONF
worker_processes 1;
pid $DIR/nginx.pid;
error_log $DIR/error.log;
events { worker_connections 64; }
http {
	access_log $DIR/access.log;
	client_body_temp_path $DIR/tmp/body;
	proxy_temp_path $DIR/tmp/proxy;
	ssl_certificate $DIR/server.crt;
	ssl_certificate_key $DIR/server.key;
	proxy_http_version 1.1;
	proxy_redirect off;
	# A POST without a body (oauth access_token) still names its length, which HttpListener requires.
	map \$content_length \$stub_content_length { "" 0; default \$content_length; }
	server {
		listen 127.0.0.1:443 ssl;
		server_name .myshopify.com;
		location / {
			proxy_pass http://127.0.0.1:8704;
			proxy_set_header Host 127.0.0.1:8704;
			proxy_set_header X-Forwarded-Host \$host;
			proxy_set_header Content-Length \$stub_content_length;
		}
	}
	server {
		listen 127.0.0.1:443 ssl;
		server_name .freshbooks.com;
		location / {
			proxy_pass http://127.0.0.1:8705;
			proxy_set_header Host 127.0.0.1:8705;
			proxy_set_header X-Forwarded-Host \$host;
			proxy_set_header Content-Length \$stub_content_length;
		}
	}
}
CONF
nginx -t -c "$DIR/nginx.conf" 2>&1 | grep -v "successful\|syntax is ok" || true
echo "stub TLS front ready: $SHOPIFY_HOST, $FB_HOST -> 127.0.0.1:443 (conf $DIR/nginx.conf)"
