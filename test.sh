#!/usr/bin/env bash
# Builds everything, then runs the tests under Mono and Xvfb with throwaway registries (see README).
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/libuser32.so stubs/user32.c
dotnet build tests -v q -nologo
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
scratch=$(mktemp -d)
LC_ALL=C HOME=$scratch TMPDIR=$scratch MONO_REGISTRY_PATH=$scratch/machine APPDATA=$scratch/AppData MONO_IOMAP=all LD_LIBRARY_PATH=$PWD/stubs \
  xvfb-run -a mono "$runner" bin/Tests.dll
