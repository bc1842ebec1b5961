#!/usr/bin/env bash
# Installs what is missing here (Debian packages), builds the solution, and starts MariaDB with the
# back-office server stand-in (stubs/Servidor). Called by scripts/test.sh and scripts/start.sh.
set -euo pipefail
cd "$(dirname "$0")/.."
faltam=""
for p in mono-complete mariadb-server curl locales; do
  dpkg -s "$p" >/dev/null 2>&1 || faltam="$faltam $p"
done
if [ -n "$faltam" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $faltam
fi
if ! locale -a | grep -qi '^pt_BR.utf8$'; then
  sed -i 's/^# *\(pt_BR.UTF-8 UTF-8\)/\1/' /etc/locale.gen
  grep -q '^pt_BR.UTF-8 UTF-8' /etc/locale.gen || echo 'pt_BR.UTF-8 UTF-8' >> /etc/locale.gen
  locale-gen >/dev/null
fi
dotnet build DaltaTro.sln -nologo -v q
