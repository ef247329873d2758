#!/usr/bin/env bash
# Builds and starts the site on http://127.0.0.1:8080/: PostgreSQL for SQL Server, aiosmtpd for the
# mail server, fastcgi-mono-server4 behind nginx for IIS. Running it again while the site is up does no harm.
set -eu
cd "$(dirname "$0")"
root=$(pwd)
packages="mono-complete mono-fastcgi-server4 nginx postgresql python3-aiosmtpd"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi
listening() { (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
mkdir -p .run mail/cur mail/new mail/tmp

dotnet build src/Membersystem.csproj -nologo -v q

service postgresql start
if ! runuser -u postgres -- psql -lqt | cut -d '|' -f 1 | grep -qw membersystem; then
    runuser -u postgres -- psql -q -c "CREATE USER membersystem PASSWORD 'membersystem'"
    runuser -u postgres -- psql -q -c "CREATE DATABASE membersystem OWNER membersystem"
    for sql in stubs/sqlserver.sql src/App_Data/membersystem.sql; do
        PGPASSWORD=membersystem psql -q -h 127.0.0.1 -U membersystem -d membersystem -v ON_ERROR_STOP=1 -f "$sql"
    done
fi

listening 2525 || setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$root/mail" \
    > .run/smtp.log 2>&1 < /dev/null &
listening 9000 || MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 \
    > .run/fastcgi.log 2>&1 < /dev/null &
listening 8080 || nginx -p "$root/" -c nginx.conf

for i in $(seq 120); do
    if curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx; then
        echo "Membersystem is up on http://127.0.0.1:8080/Default.aspx"
        exit 0
    fi
    sleep 1
done
echo "the site did not answer; see .run/*.log" >&2
exit 1
