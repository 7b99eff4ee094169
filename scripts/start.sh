#!/usr/bin/env bash
# Starts one of the programs as a user would: start.sh FenraNex | PrintProcessor [taskId [auto]] | ExplorerContextMenuProcessor <file>
# Paths in the code are joined with backslashes: MONO_IOMAP=all maps them. GUI programs need an X display:
# without DISPLAY, an Xvfb display :77 is started with a system tray (trayer, top left: Mono opens the tray menu below and right of the click) for FenraNex's icon.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
INSTALL_DIR=${INSTALL_DIR:-$(dirname "$here")/bin}
export MONO_IOMAP=all
# The programs start each other as "<InstallDir>\X.exe"; Mono takes the folder before the backslash for the
# application base, so the install folder is named as an assembly path as well.
export MONO_PATH="$INSTALL_DIR${MONO_PATH:+:$MONO_PATH}"
export PATH="$(dirname "$here")/stubs/explorer:$PATH"
prog=$1; shift
if [ "$prog" != ExplorerContextMenuProcessor ] && [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:77
  if ! xdpyinfo -display :77 >/dev/null 2>&1; then
    Xvfb :77 -screen 0 1280x800x24 >/dev/null 2>&1 &
    sleep 1
    trayer --edge top --align left >/dev/null 2>&1 &
    sleep 1
  fi
fi
exec mono "$INSTALL_DIR/$prog.exe" "$@"
