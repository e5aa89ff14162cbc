#!/bin/sh
# Starts the local test directory: slapd on ldap://127.0.0.1:389/ (the port a domain login uses) with ad.schema and
# directory.ldif, data in $1 (default /tmp/wcc-slapd). Does nothing when that directory already answers.
# Stop it with: kill $(cat <dir>/slapd.pid)
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${1:-/tmp/wcc-slapd}
port=389
if ldapwhoami -x -H "ldap://127.0.0.1:$port" -D "CN=svc,CN=Users,DC=corp,DC=test" -w svcpw >/dev/null 2>&1; then exit 0; fi
rm -rf "$dir"; mkdir -p "$dir/db"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/ad.schema
modulepath /usr/lib/ldap
moduleload back_mdb
pidfile $dir/slapd.pid
access to dn.base="" by * read
access to attrs=userPassword by anonymous auth by * none
access to attrs=entry,objectClass,sAMAccountName,distinguishedName by * read
access to * by users read by * none
database mdb
suffix "DC=corp,DC=test"
rootdn "CN=admin,DC=corp,DC=test"
directory $dir/db
index objectClass eq
CONF
slapadd -f "$dir/slapd.conf" -l "$here/directory.ldif" >/dev/null
slapd -f "$dir/slapd.conf" -h "ldap://127.0.0.1:$port/"
for i in 1 2 3 4 5 6 7 8 9 10; do
  ldapwhoami -x -H "ldap://127.0.0.1:$port" -D "CN=svc,CN=Users,DC=corp,DC=test" -w svcpw >/dev/null 2>&1 && exit 0
  sleep 0.5
done
echo "slapd did not start" >&2; exit 1
