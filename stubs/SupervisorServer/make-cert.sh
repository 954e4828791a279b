#!/usr/bin/env bash
# Stand-in setup: makes a self-signed certificate for localhost in certs/ for the stand-in
# Supervisor server, and adds it to this machine's trusted roots (run as root).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p certs
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
  -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1" \
  -keyout certs/localhost.key -out certs/localhost.crt 2>/dev/null
cp certs/localhost.crt /usr/local/share/ca-certificates/supervisor-stand-in-localhost.crt
update-ca-certificates >/dev/null
