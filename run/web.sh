#!/usr/bin/env bash
# Serves the web parts under fastcgi-mono-server4 behind nginx, on 127.0.0.1 only.
#   bash run/web.sh start [027 018 013]   (default: 027)
#   bash run/web.sh stop
# Each app is the folder holding its Global.asax, Web.config and bin/ (build it first, e.g.
# `dotnet build WCWebService/WCWebService.csproj`). Ports and folders can be changed with
# PORT_<app> / ROOT_<app> (e.g. PORT_027=8027, ROOT_027=/path/to/app). App_Data of every app is
# the shared data folder WC_DATA (default run/data), so the apps share one database; nginx's
# and the FastCGI servers' files go to WC_RUN (default run/data/web).
set -euo pipefail
REPO="$(cd "$(dirname "$0")/.." && pwd)"
DATA="${WC_DATA:-$REPO/run/data}"
RUN="${WC_RUN:-$DATA/web}"
declare -A FOLDER=([027]=WCWebService [018]=WorldCardCloud [013]=DorsaNo)

stop() {
  [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  for pidfile in "$RUN"/fastcgi-*.pid; do
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
  done
  rm -f "$RUN/nginx.pid"
}

start() {
  local apps=("$@"); [ ${#apps[@]} -eq 0 ] && apps=(027)
  mkdir -p "$RUN/tmp" "$DATA"
  local servers=""
  for app in "${apps[@]}"; do
    local rootvar="ROOT_$app" portvar="PORT_$app"
    local root="${!rootvar:-$REPO/${FOLDER[$app]}}" port="${!portvar:-8$app}" fcgi="9$app"
    [ -e "$root/App_Data" ] || ln -s "$DATA" "$root/App_Data"
    # 013's Swagger description reads the XML comments of its two assemblies from App_Data.
    if [ "$app" = 013 ]; then cp -f "$root/bin/DorsaNo.xml" "$root/bin/DorsaNoModels.xml" "$root/App_Data/"; fi
    # ASP.NET shadow-copies bin/, so the native libraries there are found through LD_LIBRARY_PATH.
    MONO_IOMAP=all LD_LIBRARY_PATH="$root/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" nohup fastcgi-mono-server4 "/applications=/:$root" "/socket=tcp:127.0.0.1:$fcgi" \
      "/logfile=$RUN/fastcgi-$app.log" /printlog=false > "$RUN/fastcgi-$app.out" 2>&1 &
    echo $! > "$RUN/fastcgi-$app.pid"
    servers+="
  server {
    listen 127.0.0.1:$port;
    root $root;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO \"\";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }"
    echo "$app: http://127.0.0.1:$port/ ($root)"
  done
  cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  client_max_body_size 20m;$servers
}
CONF
  nginx -c "$RUN/nginx.conf" -p "$RUN"
}

case "${1:-}" in
  start) shift; stop; start "$@" ;;
  stop) stop ;;
  *) echo "usage: $0 start [027 018 013] | stop" >&2; exit 2 ;;
esac
