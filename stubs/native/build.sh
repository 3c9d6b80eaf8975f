#!/usr/bin/env bash
# Builds each stand-in C source in this folder into lib<name>.so in stubs/native/bin (see README).
set -e
cd "$(dirname "$0")"
mkdir -p bin
for f in *.c; do
  [ -e "$f" ] || continue
  gcc -shared -fPIC -O2 -o "bin/lib${f%.c}.so" "$f"
done
