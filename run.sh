#!/usr/bin/env bash
# ./run.sh start   builds, starts the SQL Server stand-in (with the example data), the site under
#                  Mono's FastCGI server and nginx on 127.0.0.1, and prints the site's address
# ./run.sh stop    stops what start started, by the PIDs it wrote
# ./run.sh test    builds, starts all of it on a fresh database folder, runs the tests, stops it
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
SQL_PORT=14333      # the port in src/Web.config's connection strings
FCGI_PORT=9071
WEB_PORT=${WEB_PORT:-8071}
export MONO_IOMAP=all

build() {
    dotnet build src/BrateVex.csproj -nologo -v q -clp:ErrorsOnly\;NoSummary
}

# start RUN_DIR [SEED_DIR]: starts the three servers, their PIDs into RUN_DIR/pids.
start() {
    local run=$1
    mkdir -p "$run/tmp"
    : > "$run/pids"
    python3 stubs/sqlserver/sqlserver.py --port $SQL_PORT --data "$run/data" --schema src/App_Data \
        ${2:+--seed "$2"} > "$run/sqlserver.log" 2>&1 &
    echo $! >> "$run/pids"
    fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FCGI_PORT > "$run/fastcgi.log" 2>&1 &
    echo $! >> "$run/pids"
    cat > "$run/nginx.conf" <<EOF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/tmp;
    fastcgi_temp_path $run/tmp;
    proxy_temp_path $run/tmp;
    uwsgi_temp_path $run/tmp;
    scgi_temp_path $run/tmp;
    server {
        listen 127.0.0.1:$WEB_PORT;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
    nginx -p "$run" -c "$run/nginx.conf" -e "$run/nginx-error.log" > "$run/nginx.log" 2>&1 &
    echo $! >> "$run/pids"
    # The first request makes Mono compile and start the site.
    for _ in $(seq 120); do
        code=$(curl -s -o /dev/null -w '%{http_code}' -X POST "http://127.0.0.1:$WEB_PORT/Token" || true)
        if [ "$code" != 000 ] && [ "$code" != 502 ]; then
            # A server that could not take its port has ended: another one answers there.
            xargs kill -0 < "$run/pids" || { echo "a port is taken; logs in $run" >&2; return 1; }
            echo "BrateVex answers on http://127.0.0.1:$WEB_PORT/"
            return 0
        fi
        sleep 1
    done
    echo "the site did not start; logs in $run" >&2
    return 1
}

stop() {
    [ -f "$1/pids" ] && xargs -r kill < "$1/pids" 2>/dev/null || true
    rm -f "$1/pids"
}

case "${1:-}" in
    start)
        build
        RUN=/tmp/bratevex-run
        stop "$RUN"
        start "$RUN" stubs/sqlserver/example
        echo "stop it with: ./run.sh stop"
        ;;
    stop)
        stop /tmp/bratevex-run
        ;;
    test)
        build
        dotnet build tests/Tests.csproj -nologo -v q -clp:ErrorsOnly\;NoSummary
        RUN=$(mktemp -d /tmp/bratevex-test.XXXXXX)
        trap 'stop "$RUN"' EXIT
        start "$RUN"
        RUNNER=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net452/xunit.console.exe
        SITE_URL="http://127.0.0.1:$WEB_PORT/" mono "$RUNNER" tests/bin/Tests.dll -noshadow
        ;;
    *)
        echo "usage: ./run.sh start|stop|test" >&2
        exit 2
        ;;
esac
