#!/bin/bash
# Sets up and starts the local backup server (run as root): the accounts `customer` (password customer-pw)
# and `laptops`, both with home `/`, the server's tree (/send, /log, /partial-transfers, /verify.txt),
# and sshd from sshd_config beside this file. Tests add keys to /etc/ssh/backup_keys/<user>.
set -e
here=$(cd "$(dirname "$0")" && pwd)
getent group backup >/dev/null || groupadd backup
for u in customer laptops; do
  id "$u" >/dev/null 2>&1 || useradd -d / -M -s /bin/bash -g backup "$u"
done
echo 'customer:customer-pw' | chpasswd
mkdir -p /etc/ssh/backup_keys /send /log /partial-transfers /run/sshd
touch /etc/ssh/backup_keys/customer /etc/ssh/backup_keys/laptops
chmod 777 /etc/ssh/backup_keys; chmod 666 /etc/ssh/backup_keys/*
chgrp backup /send /log /partial-transfers; chmod 2777 /send /log /partial-transfers
[ -f /verify.txt ] || echo version1.0 > /verify.txt
[ -f /etc/ssh/ssh_host_rsa_key ] || ssh-keygen -A
if [ -f /run/sshd-backup.pid ] && kill -0 "$(cat /run/sshd-backup.pid)" 2>/dev/null; then kill "$(cat /run/sshd-backup.pid)"; sleep 0.5; fi
/usr/sbin/sshd -f "$here/sshd_config"
