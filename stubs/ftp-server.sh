#!/bin/bash
# Stand-in for the iPhone's FTP server: starts Debian's real FTP server (python3-pyftpdlib) with
# the account and port of src/Properties/Resources.resx (UserName, Password, Port), or stops it.
#   bash stubs/ftp-server.sh start [ADDRESS [FOLDER]]   (127.0.0.2 and /tmp/bctp-ftp by default)
#   bash stubs/ftp-server.sh stop
# 127.0.0.1 is not used: the program takes it as this PC and keeps the zip instead of sending it.
set -e
resx="$(dirname "$0")/../src/Properties/Resources.resx"
value() { grep -A1 "<data name=\"$1\"" "$resx" | sed -n 's/.*<value>\(.*\)<\/value>.*/\1/p'; }
pidfile=/tmp/bctp-ftp.pid
log=/tmp/bctp-ftp.log
case "$1" in
  start)
    address=${2:-127.0.0.2}
    folder=${3:-/tmp/bctp-ftp}
    mkdir -p "$folder"; : > "$log"
    /usr/bin/python3 -m pyftpdlib -i "$address" -p "$(value Port)" -u "$(value UserName)" \
      -P "$(value Password)" -w -d "$folder" > "$log" 2>&1 &
    echo $! > "$pidfile"
    for i in $(seq 50); do
      grep -q "starting FTP server" "$log" && { echo "FTP server on $address, receiving into $folder"; exit 0; }
      kill -0 "$(cat "$pidfile")" 2>/dev/null || break
      sleep 0.2
    done
    cat "$log"; exit 1 ;;
  stop)
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null; rm -f "$pidfile" ;;
  *)
    echo "usage: $0 start [ADDRESS [FOLDER]] | stop"; exit 2 ;;
esac
