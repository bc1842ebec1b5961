#!/usr/bin/env bash
# The test command: installs what is missing, builds, starts MariaDB and the server stand-in with a
# fresh database, and runs the tests on a device whose data folder (HOME) is new and empty.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/instalar.sh
bash stubs/Servidor/setup.sh --seed --servidor
dados=$(mktemp -d -t daltatro-teste.XXXX)
DOTNET_CLI_UI_LANGUAGE=en DOTNET_CLI_HOME="$HOME" HOME="$dados" LANG=pt_BR.UTF-8 dotnet test DaltaTro.sln --no-build -nologo
