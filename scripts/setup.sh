#!/usr/bin/env bash
# The installer's part on Linux: writes into Mono's file registry the values the programs read
# (what the Windows installer and Windows itself provide), and creates the folders they name.
#   ZR_DATA     data folder (default ~/.local/share/ZenvoRio/): Log/, Tmp/, toUpload/, sent/ and templates
#   INSTALL_DIR install folder (default <repo>/bin, where the build puts every program)
# Values of the stand-ins and other areas come from scripts/registry.d/*.txt (Name=Value per line).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
repo=$(dirname "$here")
INSTALL_DIR=${INSTALL_DIR:-$repo/bin}
ZR_DATA=${ZR_DATA:-$HOME/.local/share/ZenvoRio/}
mkdir -p "$ZR_DATA/Log" "$ZR_DATA/Tmp" "$ZR_DATA/toUpload" "$ZR_DATA/sent"
# PrintProcessor's document barcode and QR templates: BarcodeTemplatesDir is LogDir's parent folder.
cp "$repo"/004_PrintProcessor/templates/* "$ZR_DATA"

hkcu="$HOME/.mono/registry/CurrentUser/software/zenvorio/cloudprinter"
hklm_ndp="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/net framework setup/ndp/v4/full"

# name=value lines: the install folders first, then every area's file (later lines win).
{
  echo "InstallDir=$INSTALL_DIR"
  echo "LogDir=${ZR_DATA%/}/Log/"
  echo "TmpDir=${ZR_DATA%/}/Tmp"
  echo "InvoicesBaseFolder=${ZR_DATA%/}/"
  echo "AppVersion=1.0.0.0"
  cat "$here"/registry.d/*.txt 2>/dev/null || true
} | grep -v '^\s*#' | grep '=' | python3 "$here/regset.py" "$hkcu"

# The Windows key the start path reads: .NET Framework 4.8 (Release 528040) is installed.
mkdir -p "$hklm_ndp"
printf 'Release=528040\n' | python3 "$here/regset.py" --int "$hklm_ndp"

# "Pacific Standard Time" is a Windows time-zone id; Windows knows it, Linux by another name.
if [ -d /usr/share/zoneinfo ] && [ ! -e "/usr/share/zoneinfo/Pacific Standard Time" ]; then
  ln -s America/Los_Angeles "/usr/share/zoneinfo/Pacific Standard Time" 2>/dev/null || true
fi

# The printer: CUPS with a PDF queue (pages land under ~/PDF/).
if command -v cupsd >/dev/null; then
  pgrep -x cupsd >/dev/null || cupsd
  lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_noopt.ppd || true
fi

for s in "$repo"/stubs/*/setup.sh; do [ -f "$s" ] && bash "$s"; done
echo "setup: registry written to $hkcu; data in $ZR_DATA"
