#!/usr/bin/env bash
# ./run.sh serves the site on http://127.0.0.1:8080; ./run.sh test runs the tests on a fresh database.
set -e
cd "$(dirname "$0")"
if ! which fastcgi-mono-server4 mcs nginx mysqld >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light mariadb-server
fi
service mariadb start
if [ "$1" = test ]; then
    mysql -e 'DROP DATABASE IF EXISTS wa'
    rm -rf /tmp/wa-mail src/App_Data/error.log
fi
mysql < db/schema.sql
mkdir -p /tmp/wa-mail
dotnet build src
conf=$(mktemp)
echo "events {} http { server { listen 127.0.0.1:8080; root $PWD/src;
    location / { include /etc/nginx/fastcgi.conf; fastcgi_pass 127.0.0.1:9001; } } }" > "$conf"
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9001 &
mono=$!
nginx -c "$conf" -g "pid $conf.pid; daemon off;" &
web=$!
trap 'kill $mono $web' EXIT
# The first request compiles the page: wait for its answer (signed out: a redirect).
for i in $(seq 300); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Account/Message.aspx)" = 302 ] && break || sleep 1
done
if [ "$1" = test ]; then dotnet test tests; else wait; fi
