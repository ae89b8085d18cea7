#!/usr/bin/env bash
# Stand-in for the vendor's update server: serves this folder (CheckVersions.xml) over HTTPS on
# 127.0.0.1:8443 with openssl s_server, under a self-signed certificate for localhost that it
# makes on first use and trusts in Mono's user store. The certificate's subject names the time it
# was made: Mono's store files a certificate under the hash of its subject, and another clone's
# certificate under the same subject would push this one out. With a command as its arguments it
# serves while that command runs, then stops and exits with the command's status; with none, it
# serves until stopped.
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
if [ ! -f "$stubs/localhost.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 \
    -subj "/O=TeldeRen update-server stand-in $(date +%s%N)/CN=localhost" -addext subjectAltName=DNS:localhost \
    -keyout "$stubs/localhost.key" -out "$stubs/localhost.pem" 2>/dev/null
fi
cert-sync --quiet --user "$stubs/localhost.pem"
(cd "$stubs" && exec openssl s_server -quiet -WWW -accept 127.0.0.1:8443 \
  -cert localhost.pem -key localhost.key) >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8443) 2>/dev/null; do
  kill -0 $server
  sleep 0.2
done
if [ $# -eq 0 ]; then
  wait $server
fi
status=0
"$@" || status=$?
exit $status
