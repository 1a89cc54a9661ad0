#!/bin/sh
# Starts mCamView (built by the README's build command) in the current working directory,
# which holds mCamView.xml. Installs the stand-in RTSP player where mCamView looks for it and
# loads the cameras of GSSCM_CAMERAS (default: stubs/Gsscm/cameras.txt) into the helper stand-in.
set -e
root=$(cd "$(dirname "$0")" && pwd)
mkdir -p "/Program Files/Philips" "$HOME/.mono/registry/CurrentUser/software/philips/platform4pocketplayer"
cp "$root/stubs/player/bin/Debug/net48/Platform4PocketPlayer.exe" "/Program Files/Philips/"
export GSSCM_CAMERAS="${GSSCM_CAMERAS:-$root/stubs/Gsscm/cameras.txt}"
exec mono "$root/src/mCamView/bin/Debug/net48/mCamView.exe"
