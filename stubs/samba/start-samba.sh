#!/usr/bin/env bash
# Stand-in for the office SMB file server that NetDriveManager maps drives from: a real Samba
# (Debian's smbd) listening on 127.0.0.1:445 only, with share « partage » and users « alice » and
# « bob » (a second account, to mount the share « by hand » under another user).
# Usage: start-samba.sh         start (does nothing if already running), print connection details
#        start-samba.sh --stop  stop it
# State (smb.conf, share folder, logs, pid): $NDM_SAMBA_DIR, default /tmp/ndm-samba.
set -euo pipefail

DIR="${NDM_SAMBA_DIR:-/tmp/ndm-samba}"
CONF="$DIR/smb.conf"
SHARE_DIR="$DIR/partage"
USER_NAME=alice
PASSWORD='S3cret!pa$$'
OTHER_USER=bob
OTHER_PASSWORD='B0b-pa$$'

running() { [ -f "$DIR/run/smbd.pid" ] && kill -0 "$(cat "$DIR/run/smbd.pid")" 2>/dev/null; }

if [ "${1:-}" = "--stop" ]; then
    if running; then kill "$(cat "$DIR/run/smbd.pid")"; echo "Samba arrêté."; else echo "Samba n'était pas lancé."; fi
    exit 0
fi

if ! command -v smbd >/dev/null || ! command -v smbclient >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq samba smbclient >/dev/null
fi

mkdir -p "$DIR"/{private,lock,state,cache,run,log} "$SHARE_DIR"
cat > "$CONF" <<CONF
[global]
    workgroup = WORKGROUP
    server role = standalone server
    interfaces = lo
    bind interfaces only = yes
    smb ports = 445
    disable netbios = yes
    map to guest = never
    passdb backend = tdbsam:$DIR/private/passdb.tdb
    private dir = $DIR/private
    lock directory = $DIR/lock
    state directory = $DIR/state
    cache directory = $DIR/cache
    pid directory = $DIR/run
    log file = $DIR/log/smbd.log
    load printers = no
    printing = bsd
    printcap name = /dev/null

[partage]
    path = $SHARE_DIR
    read only = no
    valid users = $USER_NAME $OTHER_USER
CONF

for u in "$USER_NAME" "$OTHER_USER"; do
    id "$u" >/dev/null 2>&1 || useradd --no-create-home --shell /usr/sbin/nologin "$u"
done
chown "$USER_NAME" "$SHARE_DIR"
printf '%s\n%s\n' "$PASSWORD" "$PASSWORD" | smbpasswd -c "$CONF" -a -s "$USER_NAME" >/dev/null
printf '%s\n%s\n' "$OTHER_PASSWORD" "$OTHER_PASSWORD" | smbpasswd -c "$CONF" -a -s "$OTHER_USER" >/dev/null

if ! running; then
    smbd -D -s "$CONF"
    for _ in $(seq 50); do
        (exec 3<>/dev/tcp/127.0.0.1/445) 2>/dev/null && break
        sleep 0.1
    done
fi

echo "Samba prêt : //127.0.0.1/partage  utilisateur $USER_NAME  mot de passe $PASSWORD  (dossier $SHARE_DIR)"
echo "Second compte : $OTHER_USER  mot de passe $OTHER_PASSWORD"
