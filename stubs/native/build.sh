#!/usr/bin/env bash
# Builds each stand-in C source in this folder into lib<name>.so in stubs/native/bin (see README).
set -e
cd "$(dirname "$0")"
mkdir -p bin
for f in *.c; do
  [ -e "$f" ] || continue
  gcc -shared -fPIC -O2 -o "bin/lib${f%.c}.so" "$f"
done
# Windows matches DLL names without regard to case; the agent imports both "user32" and "User32".
ln -sf libuser32.so bin/libUser32.so
