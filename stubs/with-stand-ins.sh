#!/bin/bash
# Runs the program ("start") or the tests ("test") with the stand-ins from stubs/: builds the
# native audio stand-ins, starts the stand-in server on 127.0.0.1, points the program at it and
# puts the file-browser stand-in first on PATH. Without a DISPLAY the program or tests get Xvfb.
set -e
cd "$(dirname "$0")/.."
port=${STUB_PORT:-8765}
out=$PWD/bin/Debug/net48
bash stubs/native/build.sh "$PWD/stubs/native/out"
export LD_LIBRARY_PATH="$PWD/stubs/native/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$PWD/stubs:$PATH"
export TTS_API_URL=http://127.0.0.1:$port/v1/
export TTS_VOICE_LIST_URL=http://127.0.0.1:$port/voices/voice_list.json
export TTS_HISTORY_URL=http://127.0.0.1:$port/tts/api/
export TTS_LOGIN_URL=http://127.0.0.1:$port/tts/login
python3 stubs/server/server.py "$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 50); do curl -s -o /dev/null "http://127.0.0.1:$port/voices/voice_list.json" && break; sleep 0.2; done
display() { if [ -n "$DISPLAY" ]; then "$@"; else xvfb-run -a -s "-screen 0 1400x900x24" "$@"; fi; }
case "$1" in
  start)
    dotnet build TTSElevenlabs.csproj -nologo -v q
    cd "$out" && display mono TTSElevenlabs.exe ;;
  test)
    display dotnet test src/Tests/TTSElevenlabs.Tests.csproj ;;
  *)
    echo "usage: $0 start|test" >&2; exit 2 ;;
esac
