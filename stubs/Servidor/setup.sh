#!/bin/bash
# Stand-in of the back-office server: starts MariaDB, creates the account and the database from schema.sql, optionally starts the HTTP server.
# Usage: stubs/Servidor/setup.sh [--seed] [--servidor]
#   --seed      also load seed.sql (one company, wallets, a product group)
#   --servidor  also build (if needed) and start Servidor.exe in the background on port 63313
# Environment (defaults): DB_HOST=127.0.0.1 DB_PORT=3306 DB_USER=vendedor DB_PASS=vendedor DB_NAME=sellerdb
# Run as root (uses MariaDB's root@localhost socket login). Drops and recreates DB_NAME every time.
set -e
AQUI="$(cd "$(dirname "$0")" && pwd)"
DB_HOST="${DB_HOST:-127.0.0.1}"; DB_PORT="${DB_PORT:-3306}"
DB_USER="${DB_USER:-vendedor}"; DB_PASS="${DB_PASS:-vendedor}"; DB_NAME="${DB_NAME:-sellerdb}"
SEED=0; SERVIDOR=0
for a in "$@"; do case "$a" in --seed) SEED=1;; --servidor) SERVIDOR=1;; esac; done

# 1. MariaDB running?
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  if [ ! -d /var/lib/mysql/mysql ]; then
    mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
  fi
  (setsid mysqld_safe --user=mysql --port="$DB_PORT" --max-allowed-packet=64M >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 0.5; done
  mariadb-admin ping >/dev/null 2>&1 || { echo "MariaDB did not start" >&2; exit 1; }
fi
mariadb -e "SET GLOBAL max_allowed_packet = 67108864;"

# 2. Account (password login, mysql_native_password) and database.
mariadb <<SQL
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'%' IDENTIFIED BY '$DB_PASS';
ALTER USER '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
ALTER USER '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
ALTER USER '$DB_USER'@'%' IDENTIFIED BY '$DB_PASS';
GRANT ALL PRIVILEGES ON *.* TO '$DB_USER'@'localhost' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO '$DB_USER'@'127.0.0.1' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO '$DB_USER'@'%' WITH GRANT OPTION;
FLUSH PRIVILEGES;
DROP DATABASE IF EXISTS \`$DB_NAME\`;
CREATE DATABASE \`$DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
SQL
mariadb "$DB_NAME" < "$AQUI/schema.sql"
[ "$SEED" = 1 ] && mariadb "$DB_NAME" < "$AQUI/seed.sql"
echo "MariaDB ready: database $DB_NAME, user $DB_USER/$DB_PASS at $DB_HOST:$DB_PORT"

# 3. HTTP server on 63313 (left alone if something already answers there).
if [ "$SERVIDOR" = 1 ]; then
  conectado() { curl -s -m 3 -X POST -H 'Content-Type: application/json' \
    -d '{ "tipo" : "CONECTADO", "comando" : "bmFkYQ==" }' http://127.0.0.1:63313/api/geral 2>/dev/null | grep -q '"msg":"CONECTADO"'; }
  if conectado; then echo "Servidor already answering on 63313"; exit 0; fi
  EXE="$(ls "$AQUI"/bin/Debug/net48/*/Servidor.exe 2>/dev/null | head -1)"
  if [ -z "$EXE" ]; then
    (cd "$AQUI" && dotnet build Servidor.csproj -v q -nologo >/dev/null)
    EXE="$(ls "$AQUI"/bin/Debug/net48/*/Servidor.exe | head -1)"
  fi
  LOG="${SERVIDOR_LOG:-/tmp/servidor-63313.log}"
  DB_HOST="$DB_HOST" DB_PORT="$DB_PORT" DB_USER="$DB_USER" DB_PASS="$DB_PASS" DB_NAME="$DB_NAME" \
    setsid nohup mono "$EXE" >"$LOG" 2>&1 < /dev/null &
  echo $! > /tmp/servidor-63313.pid
  for i in $(seq 1 40); do conectado && break; sleep 0.5; done
  conectado || { echo "Servidor did not answer; see $LOG" >&2; exit 1; }
  echo "Servidor answering on http://127.0.0.1:63313/api/geral (pid $(cat /tmp/servidor-63313.pid), log $LOG)"
fi
