#!/bin/sh
# MonoGame's content builder runs ffmpeg/ffprobe under the names mgcb-ffmpeg and mgcb-ffprobe:
# link them to the system's (Debian) ffmpeg and ffprobe.
set -e
for tool in ffmpeg ffprobe; do
    target=$(command -v "$tool") || { echo "$tool not found (apt-get install -y ffmpeg)" >&2; exit 1; }
    ln -sf "$target" "/usr/local/bin/mgcb-$tool"
done
