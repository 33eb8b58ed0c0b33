#!/usr/bin/env bash
# Serves the site at http://127.0.0.1:$PORT/ (8080 unless set): builds it if needed, then starts
# the SQL Server stand-in with the schema and the data, fastcgi-mono-server4 and nginx, and stops
# them all on Ctrl+C. SITE (the site root, src/ unless set) holds App_Data/Logon.dbc, whose
# connection string names the stand-in's port; DATA names the data file (example-data.sql).
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
SITE=$(readlink -f "${SITE:-src}")
DATA=$(readlink -f "${DATA:-example-data.sql}")
SQL_PORT=$(grep -o '127\.0\.0\.1,[0-9]*' "$SITE/App_Data/Logon.dbc" | cut -d, -f2)

if [ ! -f src/bin/RalbeTec.ILLiad.WebCirculation.dll ] || [ ! -f stubs/SqlServer/bin/SqlServer.dll ]; then
    dotnet build WebCirculation.slnx
fi

run=$(mktemp -d)
chmod 755 "$run"
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM

dotnet stubs/SqlServer/bin/SqlServer.dll "$SQL_PORT" src/App_Data/Schema.sql "$DATA" > "$run/sql.log" 2>&1 &
until grep -qs listening "$run/sql.log"; do sleep 0.2; done

fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" > "$run/fastcgi.log" 2>&1 &
fastcgi=$!
until (exec 3<>"/dev/tcp/127.0.0.1/$FASTCGI_PORT") 2>/dev/null; do
    kill -0 $fastcgi 2>/dev/null || { cat "$run/fastcgi.log" >&2; exit 1; }
    sleep 0.2
done

cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$PORT;
        location / {
            root $SITE;
            index Default.aspx;
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
nginx -c "$run/nginx.conf" -g 'daemon off;' &
echo "Serving the site at http://127.0.0.1:$PORT/ (Ctrl+C stops it)"
wait
