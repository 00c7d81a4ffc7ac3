#!/usr/bin/env bash
# ./run.sh test   installs what is missing, builds everything and runs the tests under Xvfb.
# ./run.sh start  builds if needed, starts the web services stand-in and the program
#                 (WEBSERVICES_PORT and WEBSERVICES_RATE set its port and bytes per second).
# ./run.sh build  installs what is missing and builds.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
STATE=$ROOT/.run
PACKAGES="mono-devel libgdiplus libcairo2-dev pkg-config gcc make xvfb matchbox-window-manager ca-certificates-mono openssl python3 xdotool imagemagick"

install_missing() {
  local missing=""
  for p in $PACKAGES; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
  [ -z "$missing" ] && return 0
  if [ "$(id -u)" != 0 ]; then echo "Please install:$missing" >&2; exit 1; fi
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
}

build() {
  install_missing
  make -s -C stubs/native
  dotnet build EltaDor.slnx -nologo -v q
}

# The phone's stand-ins on the loader path, backslash paths mapped.
program_env() {
  export MONO_IOMAP=all
  export LD_LIBRARY_PATH="$ROOT/stubs/native/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
}

# A 480x640 (VGA) screen with a window manager, where no display is set.
start_display() {
  [ -n "${DISPLAY:-}" ] && return 0
  local n=42
  while [ -e /tmp/.X11-unix/X$n ] || [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
  Xvfb ":$n" -screen 0 480x640x24 -nolisten tcp >/dev/null 2>&1 &
  PIDS="${PIDS:-} $!"
  export DISPLAY=":$n"
  for _ in $(seq 50); do [ -e /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
  matchbox-window-manager -use_titlebar no >/dev/null 2>&1 &
  PIDS="$PIDS $!"
  echo "display: $DISPLAY"
}

# The web services stand-in as the program's proxy, its CA trusted under the current HOME.
start_webservices() {
  local port=$1 rate=$2
  mkdir -p "$STATE"
  python3 stubs/webservices/server.py --port "$port" --rate "$rate" --state "$STATE/webservices" >"$STATE/webservices-$port.log" 2>&1 &
  PIDS="${PIDS:-} $!"
  for _ in $(seq 100); do grep -q "stand-in on" "$STATE/webservices-$port.log" && break; sleep 0.1; done
  echo "web services stand-in: pid $!, port $port (log $STATE/webservices-$port.log)"
  cert-sync --quiet --user "$STATE/webservices/ca.crt" >/dev/null
  export http_proxy="http://127.0.0.1:$port" https_proxy="http://127.0.0.1:$port"
}

cleanup() { [ -n "${PIDS:-}" ] && kill $PIDS 2>/dev/null || true; }
trap cleanup EXIT

case "${1:-}" in
  build)
    build ;;
  test)
    build
    program_env
    start_display
    export HOME="$STATE/test-home"
    rm -rf "$HOME" && mkdir -p "$HOME" "$STATE"
    start_webservices "${WEBSERVICES_TEST_PORT:-8643}" 524288
    set +e
    dotnet test EltaDor.slnx --no-build -nologo 2>&1 | tee "$STATE/test.log"
    status=${PIPESTATUS[0]}
    set -e
    summary=$(grep -Eo 'Failed: +[0-9]+, Passed: +[0-9]+' "$STATE/test.log" | tail -1)
    failed=$(echo "$summary" | grep -Eo 'Failed: +[0-9]+' | grep -Eo '[0-9]+')
    passed=$(echo "$summary" | grep -Eo 'Passed: +[0-9]+' | grep -Eo '[0-9]+')
    echo "${passed:-0} passed, ${failed:-0} failed"
    exit "$status" ;;
  start)
    [ -f EltaDor/src/Test/bin/Debug/net48/Test.exe ] && [ -f stubs/native/out/libole32.so ] || build
    program_env
    start_display
    export HOME="$STATE/home"
    mkdir -p "$HOME"
    start_webservices "${WEBSERVICES_PORT:-8642}" "${WEBSERVICES_RATE:-262144}"
    cd EltaDor/src/Test/bin/Debug/net48
    mono Test.exe ;;
  *)
    echo "usage: ./run.sh test|start|build" >&2; exit 2 ;;
esac
