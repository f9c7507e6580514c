#!/usr/bin/env bash
# Installs what the machine lacks (Mono with WinForms, libgdiplus, Xvfb), builds every part and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
need=()
command -v mono >/dev/null || need+=(mono-complete)
[ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/x86_64-linux-gnu/libgdiplus.so.0 ] || [ -e /usr/lib/aarch64-linux-gnu/libgdiplus.so.0 ] || need+=(libgdiplus)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v pdftoppm >/dev/null || need+=(poppler-utils)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
dotnet build PclPdf.sln -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
run=(mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -noappdomain -parallel none)
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${run[@]}"; else "${run[@]}"; fi
