#!/usr/bin/env bash
# Starts the stand-in servers on loopback, installing them from Debian when missing:
# OpenLDAP's slapd standing in for Active Directory (stubs/ad, port 3890).
# Each gets its own configuration and data folder below $CATCHECKER_RUN (default /tmp/catchecker).
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
run="${CATCHECKER_RUN:-/tmp/catchecker}"

need=()
command -v slapd >/dev/null || [ -x /usr/sbin/slapd ] || need+=(slapd ldap-utils)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# Active Directory stand-in
ad="$run/ad"
if ! ldapsearch -x -H ldap://127.0.0.1:3890 -b "DC=corp,DC=example" -s base >/dev/null 2>&1; then
  rm -rf "$ad"; mkdir -p "$ad/data"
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
CONF
  /usr/sbin/slapadd -f "$ad/slapd.conf" -l "$stubs/ad/sample.ldif" -q
  /usr/sbin/slapd -f "$ad/slapd.conf" -h ldap://127.0.0.1:3890/
  for i in $(seq 50); do
    ldapsearch -x -H ldap://127.0.0.1:3890 -b "DC=corp,DC=example" -s base >/dev/null 2>&1 && break
    sleep 0.2
  done
fi
