#!/usr/bin/env bash
# Lance NetDriveManager sur cette machine Linux comme sur un Mac : Samba (serveur SMB réel) démarré,
# programmes macOS de remplacement (stubs/macos/bin) en tête du PATH, NETDRIVEMANAGER_PLATFORM=macos.
# Les arguments passent à l'appli (ex. --mount). Sans affichage, l'appli tourne sous xvfb-run.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
"$root/stubs/samba/start-samba.sh" >/dev/null
export PATH="$root/stubs/macos/bin:$PATH"
export NETDRIVEMANAGER_PLATFORM=macos
export NDM_STUB_STATE="${NDM_STUB_STATE:-$HOME/.netdrivemanager-stubs}"
run=(dotnet run --project "$root/NetDriveManager.App" --)
if [ -z "${DISPLAY:-}" ] && [[ " $* " != *" --mount "* ]]; then
  command -v xvfb-run >/dev/null || { apt-get update -q && apt-get install -y -q xvfb xauth; }
  run=(xvfb-run -a -s "-screen 0 1280x900x24" "${run[@]}")
fi
exec "${run[@]}" "$@"
