#!/bin/sh
# Builds the stand-in USB bridge driver (siusbxp.c) into DIR (default: this folder) under both
# names the App imports: Mono maps DllImport("SiUSBXp.dll") to libSiUSBXp.so and
# DllImport("SiUSBXp3.dll") to libSiUSBXp3.so, found next to App.dll.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here}
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/libSiUSBXp.so" "$here/siusbxp.c" -lpthread
cp "$out/libSiUSBXp.so" "$out/libSiUSBXp3.so"
