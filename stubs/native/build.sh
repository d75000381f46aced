#!/bin/sh
# Builds the native stand-ins (libOBDERAApi.dll and the kernel32 shim) into stubs/native/bin;
# Stubs.csproj copies them beside every program and test that references it.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -o bin/libkernel32.so kernel32.c -ldl
gcc -shared -fPIC -O2 -o bin/libOBDERAApi.dll libOBDERAApi.c -lpthread
