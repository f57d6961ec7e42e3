#!/usr/bin/env bash
# Installs what is missing (Debian's Mono and Xvfb), builds DAModder and its tests for net48,
# and runs the tests under Mono inside a virtual display, with Documents in a fresh HOME.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  sudo=$([ "$(id -u)" = 0 ] || echo sudo)
  $sudo apt-get update
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y mono-devel xvfb xauth
fi
dotnet build tests/DAModder.Tests -c Release
home=$(mktemp -d)
cd tests/DAModder.Tests/bin/Release/net48
HOME="$home" MONO_IOMAP=all xvfb-run -a mono xunit.console.exe DAModder.Tests.dll -parallel none
