#!/usr/bin/env bash
# Starts the engine as a service under mono-service, which stands in here for the Windows service manager.
set -e
here=$(cd "$(dirname "$0")" && pwd)
bin=$here/bin/Debug/net48
# The engine lower-cases its root folder, so the web root is reached through a lower-case link.
web=/tmp/elroza-webroot
ln -sfn "$here/webroot" "$web"
[ -f "$bin/EngineRuntime.config" ] || echo "<ServerSettings><RootDir value=\"$web\" /></ServerSettings>" > "$bin/EngineRuntime.config"
mono-service -d:"$bin" -l:"$bin/engine.lock" "$bin/Engine.exe"
