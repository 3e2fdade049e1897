#!/usr/bin/env bash
# Installs what is missing (Mono, xbuild, Xvfb), builds every part and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xbuild >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-xbuild xvfb xauth
fi
# ResignAssemblies (part 002) runs sn.exe from the .NET 2.0 SDK folder, which under Mono is /usr/lib/mono/2.0.
if [ ! -e /usr/lib/mono/2.0/bin/sn.exe ]; then
    mkdir -p /usr/lib/mono/2.0/bin
    cp /usr/lib/mono/4.5/sn.exe /usr/lib/mono/2.0/bin/sn.exe
fi
export MONO_IOMAP=all
# Mono's file dialog (part 001's tests) hangs when the folder it remembers in mwf_config is gone.
rm -f ~/.mono/mwf_config
dotnet build Zalmetia.Blueprint.slnx
xvfb-run -a dotnet test Zalmetia.Blueprint.slnx --no-build
