#!/bin/bash
# Builds and starts the site on 127.0.0.1: nginx-light in front of mono-fastcgi-server4.
# Stops what it started on Ctrl-C. Ports: BWP_PORT (web, 8080), BWP_FCGI_PORT (9001).
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${BWP_PORT:-8080}"
fcgi="${BWP_FCGI_PORT:-9001}"
run="${BWP_RUN_DIR:-/tmp/bwp_map_run}"
mkdir -p "$run"
[ "$1" = "--no-build" ] || dotnet build "$root/src/bwp_map.csproj" -c Release -v q -nologo

pids=""
stop() { [ -n "$pids" ] && kill $pids 2>/dev/null; wait 2>/dev/null; exit 0; }
trap stop INT TERM

export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$root/site" /socket=tcp:127.0.0.1:$fcgi /printlog=true /loglevels=Standard > "$run/fastcgi.log" 2>&1 &
pids="$pids $!"

cat > "$run/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$port;
        root $root/site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" &
pids="$pids $!"
echo "site: http://127.0.0.1:$port/map/index_en.htm"
wait
