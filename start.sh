#!/usr/bin/env bash
# Builds the site and starts it on http://127.0.0.1:8088/ : the SQL Server stand-in (stubs/) with
# db/SysBase.sql and the data file given, fastcgi-mono-server4, and nginx. Their pids go to run/pids.
# Usage: bash start.sh <data file>    Stop: kill $(cat run/pids)
set -e
cd "$(dirname "$0")"
mkdir -p run
dotnet build -v q src/basepage.csproj
mcs -r:System.Data -r:Mono.Data.Sqlite -out:run/SqlServer.exe stubs/SqlServer.cs
port=$(grep -o '127.0.0.1,[0-9]*' src/web.config | cut -d, -f2)
mono run/SqlServer.exe $port db/SysBase.sql "$1" & echo $! > run/pids
fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9088 > run/fastcgi.log 2>&1 & echo $! >> run/pids
cat > run/nginx.conf <<END
pid $PWD/run/nginx.pid;
error_log $PWD/run/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8088;
    root $PWD/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9088;
    }
  }
}
END
nginx -c $PWD/run/nginx.conf -g 'daemon off;' & echo $! >> run/pids
