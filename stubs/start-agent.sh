#!/usr/bin/env bash
# Starts the agent here, on its stand-ins (see README): builds the native stand-ins, the
# PresentationFramework stand-in, the Spine stand-in server and the agent; starts an Xvfb display
# (AGENT_DISPLAY, :99 by default) and the Spine stand-in on 127.0.0.1 (SPINE_PORT, 8470 by
# default); then runs the agent there with the settings that point it at the stand-in, and any
# Key=Value arguments given to this script. Ends the display and the server when the agent ends.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD
display=${AGENT_DISPLAY:-:99}
port=${SPINE_PORT:-8470}

bash stubs/native/build.sh
dotnet build -nologo -v q stubs/PresentationFramework/PresentationFramework.csproj
dotnet build -nologo -v q stubs/SpineServer/SpineServer.csproj
dotnet build -nologo -v q 009_GARRADEXNeoIdentityAgent/GARRADEX.NeoIdentityAgent.csproj

Xvfb "$display" -screen 0 1280x1024x24 -nolisten tcp &
xvfb=$!
mono stubs/SpineServer/bin/SpineServer.exe "$port" &
spine=$!
trap 'kill $spine $xvfb 2>/dev/null' EXIT
sleep 1

export DISPLAY=$display
export LD_LIBRARY_PATH=$root/stubs/native/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export MONO_PATH=$root/stubs/PresentationFramework/bin${MONO_PATH:+:$MONO_PATH}
mono 009_GARRADEXNeoIdentityAgent/bin/Debug/net48/GARRADEX.NeoIdentityAgent.exe \
  "ActivatePOSTURL=http://127.0.0.1:$port/authenticate" \
  "$@"
