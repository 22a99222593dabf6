#!/usr/bin/env bash
# Sets up the publisher server stand-in (stubs/PublisherServer) in place of the publisher's real hosts: maps the
# host names the app's code calls to 127.0.0.1 in /etc/hosts, makes a local CA and a certificate for those names,
# trusts the CA, then builds and starts the server on 127.0.0.1 ports 80, 443 and 53294 and waits until it answers.
# Idempotent; run as root. `setup-server.sh stop` stops the server; `setup-server.sh restart` starts it afresh (seed state).
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
STATE=/var/lib/edureader-publisher
PIDFILE="$STATE/server.pid"
mkdir -p "$STATE"

running() { [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; }
if [ "${1:-}" = stop ] || [ "${1:-}" = restart ]; then
  if running; then kill "$(cat "$PIDFILE")"; while running; do sleep 0.2; done; fi
  rm -f "$PIDFILE"
  [ "$1" = stop ] && exit 0
fi
answers() { curl -sf -o /dev/null --max-time 3 https://www.publisher.example/img/140X140.gif; }
if answers; then exit 0; fi

# The host names: those the code calls, and the one the start-up TLS check in MainActivity probes.
SRC=("$ROOT/eduReader/src" "$ROOT/eduReader.Droid/src")
PROBE="$(grep -A8 'void CheckAndInstallTLS' "$ROOT/eduReader.Droid/src/MainActivity.cs" | sed -n 's#.*new Uri("https://\([^/"]*\).*#\1#p' | head -1)"
HOSTS="$( { echo publisher.example www.publisher.example media-host.example "$PROBE"
  grep -rhoE '(//|")[A-Za-z0-9.-]+\.example' "${SRC[@]}" --include=*.cs | sed 's#^//##; s#^"##'; } | tr ' ' '\n' | grep . | sort -u | tr '\n' ' ')"
MARK="# eduReader publisher stand-in"
{ grep -v "$MARK" /etc/hosts || true; echo "127.0.0.1 $HOSTS $MARK"; } > "$STATE/hosts"
cat "$STATE/hosts" > /etc/hosts

# A local CA, trusted by the machine, and a certificate for the host names (made again when the names change).
command -v openssl >/dev/null && command -v update-ca-certificates >/dev/null || { apt-get update && apt-get install -y openssl ca-certificates; }
if [ ! -f "$STATE/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=eduReader publisher stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout "$STATE/ca.key" -out "$STATE/ca.crt" 2>/dev/null
fi
if [ ! -f "$STATE/server.crt" ] || [ "$(cat "$STATE/server.hosts" 2>/dev/null)" != "$HOSTS" ]; then
  SAN="$(for h in $HOSTS; do printf 'DNS:%s,' "$h"; done)"
  openssl req -new -newkey rsa:2048 -nodes -subj "/CN=publisher.example" -keyout "$STATE/server.key" -out "$STATE/server.csr" 2>/dev/null
  printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' "${SAN%,}" > "$STATE/server.ext"
  openssl x509 -req -in "$STATE/server.csr" -CA "$STATE/ca.crt" -CAkey "$STATE/ca.key" -CAcreateserial -days 825 \
    -extfile "$STATE/server.ext" -out "$STATE/server.crt" 2>/dev/null
  echo "$HOSTS" > "$STATE/server.hosts"
fi
if ! cmp -s "$STATE/ca.crt" /usr/local/share/ca-certificates/edureader-publisher-ca.crt; then
  cp "$STATE/ca.crt" /usr/local/share/ca-certificates/edureader-publisher-ca.crt
  update-ca-certificates >/dev/null
fi

# Build and start the server, unless it is already starting.
if ! running; then
  dotnet build "$ROOT/stubs/PublisherServer/PublisherServer.csproj" -c Release -o "$STATE/bin" > "$STATE/build.log" 2>&1 \
    || { cat "$STATE/build.log"; exit 1; }
  setsid nohup dotnet "$STATE/bin/PublisherServer.dll" --cert="$STATE/server.crt" --key="$STATE/server.key" \
    > "$STATE/server.log" 2>&1 < /dev/null &
  echo $! > "$PIDFILE"
fi
for _ in $(seq 60); do
  if answers; then echo "publisher server stand-in up (log $STATE/server.log)"; exit 0; fi
  running || break
  sleep 1
done
echo "publisher server stand-in did not answer; see $STATE/server.log" >&2
tail -20 "$STATE/server.log" >&2
exit 1
