#!/usr/bin/env bash
# Starts the stand-in servers on loopback, installing them from Debian when missing:
# OpenLDAP's slapd standing in for Active Directory (stubs/ad, LDAPS on port 6360) and MariaDB
# standing in for the HANI SQL Server database (stubs/hani, port 3306), reached through
# MariaDB's ODBC driver, registered under the name of SQL Server's driver.
# Each gets its own configuration and data folder below $CATCHECKER_RUN (default /tmp/catchecker).
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
run="${CATCHECKER_RUN:-/tmp/catchecker}"

need=()
command -v slapd >/dev/null || [ -x /usr/sbin/slapd ] || need+=(slapd ldap-utils)
command -v mariadbd >/dev/null || [ -x /usr/sbin/mariadbd ] || need+=(mariadb-server)
[ -n "$(dpkg -L odbc-mariadb 2>/dev/null | grep libmaodbc.so)" ] || need+=(odbc-mariadb)
command -v odbcinst >/dev/null || need+=(unixodbc)
command -v openssl >/dev/null || need+=(openssl)
command -v update-ca-certificates >/dev/null || need+=(ca-certificates)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# Active Directory stand-in, answering LDAP over TLS (LDAPS) only, with a certificate for 127.0.0.1
# that goes into the system trust store
ad="$run/ad"
if ! ldapsearch -x -H ldaps://127.0.0.1:6360 -b "DC=corp,DC=example" -s base >/dev/null 2>&1; then
  rm -rf "$ad"; mkdir -p "$ad/data"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1" \
    -keyout "$ad/tls.key" -out "$ad/tls.crt" 2>/dev/null
  cp "$ad/tls.crt" /usr/local/share/ca-certificates/catchecker-ad.crt
  update-ca-certificates >/dev/null 2>&1
  cat > "$ad/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include $stubs/ad/ad.schema
pidfile $ad/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "DC=corp,DC=example"
rootdn "CN=catchecker,DC=corp,DC=example"
rootpw catchecker
directory $ad/data
TLSCertificateFile $ad/tls.crt
TLSCertificateKeyFile $ad/tls.key
CONF
  /usr/sbin/slapadd -f "$ad/slapd.conf" -l "$stubs/ad/sample.ldif" -q
  /usr/sbin/slapd -f "$ad/slapd.conf" -h ldaps://127.0.0.1:6360/ </dev/null >/dev/null 2>&1
  for i in $(seq 50); do
    ldapsearch -x -H ldaps://127.0.0.1:6360 -b "DC=corp,DC=example" -s base >/dev/null 2>&1 && break
    sleep 0.2
  done
fi

# HANI database stand-in
hani="$run/hani"
odbcinst -q -d -n "ODBC Driver 17 for SQL Server" >/dev/null 2>&1 || printf '%s\n' \
  "[ODBC Driver 17 for SQL Server]" \
  "Description=MariaDB Connector/ODBC standing in for SQL Server's driver" \
  "Driver=$(dpkg -L odbc-mariadb | grep 'libmaodbc.so$' | head -n 1)" \
  | odbcinst -i -d -r >/dev/null
if ! mariadb-admin -h 127.0.0.1 -P 3306 -u terequest -p'<db-password>' ping >/dev/null 2>&1; then
  rm -rf "$hani"; mkdir -p "$hani"
  mariadb-install-db --no-defaults --datadir="$hani/data" --user=root --auth-root-authentication-method=socket >/dev/null
  /usr/sbin/mariadbd --no-defaults --datadir="$hani/data" --user=root --bind-address=127.0.0.1 --port=3306 \
    --socket="$hani/mysqld.sock" --pid-file="$hani/mysqld.pid" --log-error="$hani/error.log" </dev/null >"$hani/mariadbd.out" 2>&1 &
  for i in $(seq 100); do
    mariadb-admin --socket="$hani/mysqld.sock" -u root ping >/dev/null 2>&1 && break
    sleep 0.2
  done
  mariadb --socket="$hani/mysqld.sock" -u root < "$stubs/hani/hani.sql"
fi
