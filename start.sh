#!/usr/bin/env bash
# Builds the site and starts it with its stand-ins: stubs/, Mono's FastCGI server and nginx on 127.0.0.1:8080.
# ./start.sh stays in the foreground until Ctrl-C. test.sh sources this file for the same steps.
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
RUN="$ROOT/.run"
SITE_URL=${SITE_URL:-http://127.0.0.1:8080}
PIDS=()

install_missing() {
  local missing=()
  command -v mono >/dev/null && command -v mcs >/dev/null || missing+=(mono-devel)
  command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
  command -v nginx >/dev/null || missing+=(nginx-light)
  command -v python3 >/dev/null || missing+=(python3)
  if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
  fi
}

build_site() {
  dotnet build "$ROOT/src/APPAPIServices.csproj" -nologo -v q -clp:ErrorsOnly
}

start_site() {
  mkdir -p "$RUN/tmp"
  python3 "$ROOT/stubs/smtp.py" >"$RUN/smtp.log" 2>&1 & PIDS+=($!)
  python3 "$ROOT/stubs/gateway.py" >"$RUN/gateway.log" 2>&1 & PIDS+=($!)
  python3 "$ROOT/stubs/services.py" >"$RUN/services.log" 2>&1 & PIDS+=($!)
  fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 >"$RUN/site.log" 2>&1 & PIDS+=($!)
  sed -e "s|@RUN@|$RUN|g" -e "s|@ROOT@|$ROOT|g" >"$RUN/nginx.conf" <<'CONF'
worker_processes 1;
user root;
error_log @RUN@/nginx-error.log;
pid @RUN@/nginx.pid;
events { worker_connections 64; }
http {
  access_log @RUN@/nginx-access.log;
  client_body_temp_path @RUN@/tmp/body;
  fastcgi_temp_path @RUN@/tmp/fastcgi;
  proxy_temp_path @RUN@/tmp/proxy;
  uwsgi_temp_path @RUN@/tmp/uwsgi;
  scgi_temp_path @RUN@/tmp/scgi;
  server {
    listen 127.0.0.1:8080;
    root @ROOT@/src;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
    }
  }
}
CONF
  nginx -c "$RUN/nginx.conf" -g 'daemon off;' & PIDS+=($!)
  # the first request compiles the site: wait for it
  for _ in $(seq 1 120); do
    if [ "$(curl -s -o /dev/null -w '%{http_code}' "$SITE_URL/APPAPIServices/GetDataService.aspx")" = 200 ]; then return 0; fi
    sleep 1
  done
  echo "the site did not answer; see $RUN/site.log" >&2
  return 1
}

stop_site() {
  [ ${#PIDS[@]} -gt 0 ] && kill "${PIDS[@]}" 2>/dev/null || true
  wait 2>/dev/null || true
}

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
  trap stop_site EXIT INT TERM
  install_missing
  build_site
  start_site
  echo "Site running at $SITE_URL (logs in $RUN). Ctrl-C stops it."
  wait
fi
