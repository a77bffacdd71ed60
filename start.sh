#!/bin/bash
# Builds the site, makes its database from App_Data/article.sql if missing, and serves it on
# http://127.0.0.1:8080/ through fastcgi-mono-server4 behind nginx. Ctrl-C stops both.
# Use: ./start.sh [site folder] [port] [FastCGI port]   (defaults: site 8080 9000)
set -e
repo=$(cd "$(dirname "$0")" && pwd)
site=$(cd "${1:-$repo/site}" && pwd)
port=${2:-8080}
fcgi=${3:-9000}
dotnet build "$repo/src/article.csproj" -nologo -v q
[ -f "$site/App_Data/article.db" ] || sqlite3 "$site/App_Data/article.db" < "$repo/site/App_Data/article.sql" > /dev/null
run=$(mktemp -d)
mkdir -m 777 "$run/tmp"
chmod 755 "$run"
sed "s#127.0.0.1:8080#127.0.0.1:$port#; s#127.0.0.1:9000#127.0.0.1:$fcgi#; s#root site#root $site#" "$repo/nginx.conf" > "$run/nginx.conf"
fastcgi-mono-server4 --applications=/:"$site" --socket=tcp:127.0.0.1:$fcgi &
fcgi=$!
nginx -p "$run/" -c "$run/nginx.conf" &
trap 'kill $fcgi $! 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 130' INT TERM
echo "serving $site on http://127.0.0.1:$port/"
wait $!
