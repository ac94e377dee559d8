#!/bin/bash
# Builds the native stand-ins into $1 (default: stubs/native/out).
set -e
src=$(cd "$(dirname "$0")" && pwd)
out=${1:-$src/out}
mkdir -p "$out"
gcc -shared -fPIC -O2 -o "$out/libmsacm32.so" "$src/msacm32.c" -lmpg123
gcc -shared -fPIC -O2 -o "$out/libwinmm.so" "$src/winmm.c" -lpthread
# NAudio imports most ACM calls from "Msacm32.dll"; Mono's lookup is case-sensitive.
ln -sf libmsacm32.so "$out/libMsacm32.so"
