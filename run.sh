#!/usr/bin/env bash
# Builds, assembles site/ (web/ + stubs/web/ + the assemblies) and serves it on http://127.0.0.1:8080/ (or $PORT) until Ctrl-C.
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-8080}
dotnet build src/Cashiering.csproj -c Release -nologo -v q
rm -rf site
mkdir -p site/bin site/nginx
cp -r web/. site/
cp -r stubs/web/. site/
cp src/bin/Release/net48/*.dll site/bin/
root=$PWD/site
cat > site/nginx/nginx.conf <<CONF
daemon off;
pid $root/nginx/nginx.pid;
error_log $root/nginx/error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $root/nginx/body;
    fastcgi_temp_path $root/nginx/fastcgi;
    proxy_temp_path $root/nginx/proxy;
    uwsgi_temp_path $root/nginx/uwsgi;
    scgi_temp_path $root/nginx/scgi;
    include /etc/nginx/mime.types;
    server {
        listen 127.0.0.1:$port;
        root $root;
        index Default.aspx;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_index Default.aspx;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$((port + 1000));
        }
    }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:$root /socket=tcp:127.0.0.1:$((port + 1000)) /loglevels=Standard &
mono_pid=$!
nginx -c "$root/nginx/nginx.conf" &
nginx_pid=$!
trap 'kill $nginx_pid $mono_pid 2>/dev/null; wait' INT TERM EXIT
echo "Cashiering: http://127.0.0.1:$port/"
wait
