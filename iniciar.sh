#!/usr/bin/env bash
# Inicia o PedEletronico: compila, cria o banco a partir de src/Lorremex.sql quando falta, sobe o
# substituto do distribuidor (stubs/) e roda o programa no Mono; ao fechar, para o substituto.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q
SAIDA=src/bin/Debug/net48
BANCO="$SAIDA/C:\\LORREMEX\\Lorremex.s3db"
[ -f "$BANCO" ] || sqlite3 "$BANCO" < src/Lorremex.sql
coproc DISTRIBUIDOR { exec mono stubs/bin/Debug/net48/Distribuidor.exe "$SAIDA/PedEletronico.exe.config" stubs; }
trap 'kill $DISTRIBUIDOR_PID' EXIT
read -r PRONTO <&"${DISTRIBUIDOR[0]}"
cd "$SAIDA"
LANG=pt_BR.UTF-8 mono PedEletronico.exe
