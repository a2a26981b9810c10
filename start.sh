#!/usr/bin/env bash
# Builds SyveRia and starts it under Mono from its output folder, where it keeps its data.
# Where there is no display: xvfb-run -a ./start.sh
set -e
cd "$(dirname "$0")"
dotnet build src/SyveRia.csproj -nologo -v q
# Windows always has this key (Form1.GetStartUp opens it); a fresh Mono registry lacks it.
mkdir -p /etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/run
cd src/bin
MONO_IOMAP=all exec mono SyveRia.exe
