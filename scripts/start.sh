#!/usr/bin/env bash
# Starts PclPdfNet64 (under Xvfb when there is no display); build first with scripts/build-and-test.sh.
set -euo pipefail
cd "$(dirname "$0")/../001_PclPdfNet64/bin/Debug/net48"
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a mono PclPdfNet64.exe "$@"; else exec mono PclPdfNet64.exe "$@"; fi
