#!/usr/bin/env bash
# The start command: builds, starts MariaDB and the server stand-in (unless it already answers),
# then the device console on the main menu. Commands are read from standard input.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/instalar.sh >&2
if ! curl -s -m 3 -X POST -d '{ "tipo" : "CONECTADO", "comando" : "bmFkYQ==" }' \
     http://127.0.0.1:63313/api/geral | grep -q CONECTADO; then
  bash stubs/Servidor/setup.sh --seed --servidor >&2
fi
cd "$(ls -d src/bin/Debug/net48/linux-*/ | head -1)"
LANG=pt_BR.UTF-8 exec mono Mono.Android.exe DaltaTro.dll
