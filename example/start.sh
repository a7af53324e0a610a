#!/bin/bash
# Builds the weather control into the site's bin/ and serves the site on 127.0.0.1 with
# fastcgi-mono-server4 behind nginx, the control reading the stand-in feed (stubs/WeatherFeed)
# through the proxy that the site's Web.config names. Ctrl+C stops all three.
# Usage: example/start.sh [SITE_DIR]   (the site is example/ unless another folder is given)
# RUN_DIR, when set, is where the run's files go: nginx.conf, the logs, and feed.log, the
# requests that reached the stand-in feed.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
site=$(cd "${1:-$root/example}" && pwd)
run=${RUN_DIR:-$(mktemp -d)}

dotnet build "$root/Velrorix.Web.UI.Weather" -o "$site/bin" -nologo -v q
dotnet build "$root/stubs/WeatherFeed" -nologo -v q

pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM

dotnet "$root/stubs/WeatherFeed/bin/Debug/net10.0/WeatherFeed.dll" --urls http://127.0.0.1:8481 > "$run/feed.log" 2>&1 &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > "$run/mono.log" 2>&1 &
pids+=($!)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8480;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" &
pids+=($!)

echo "The example runs at http://127.0.0.1:8480/Default.aspx (its first request compiles the page for a few seconds). Ctrl+C stops it."
wait -n
