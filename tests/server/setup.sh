#!/bin/bash
# Sets up and starts the local backup server (run as root): the accounts `customer` (password customer-pw)
# and `laptops`, both with home `/`, the server's tree (/send, /log, /partial-transfers, /verify.txt),
# and sshd from sshd_config beside this file; the second server's tree /srv/backup-test; the proxies: SOCKS (ssh -D,
# 127.0.0.1:10800, through the account customer) and HTTP CONNECT (tinyproxy.conf, 127.0.0.1:18888), both logging
# to /var/log/backup-*.log. Tests add keys to /etc/ssh/backup_keys/<user>.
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
mkdir -p /srv/backup-test/send; chgrp backup /srv/backup-test/send; chmod 2777 /srv/backup-test/send
[ -f /etc/ssh/ssh_host_rsa_key ] || ssh-keygen -A
if [ -f /run/sshd-backup.pid ] && kill -0 "$(cat /run/sshd-backup.pid)" 2>/dev/null; then kill "$(cat /run/sshd-backup.pid)"; sleep 0.5; fi
/usr/sbin/sshd -f "$here/sshd_config"
[ -f /etc/ssh/backup_proxy_key ] || ssh-keygen -q -t ed25519 -N '' -f /etc/ssh/backup_proxy_key
grep -qF "$(cut -d' ' -f2 /etc/ssh/backup_proxy_key.pub)" /etc/ssh/backup_keys/customer || cat /etc/ssh/backup_proxy_key.pub >> /etc/ssh/backup_keys/customer
for p in /run/backup-socks.pid /run/backup-tinyproxy.pid; do
  if [ -f $p ] && kill "$(cat $p)" 2>/dev/null; then sleep 0.5; fi
done
setsid ssh -N -v -E /var/log/backup-socks.log -D 127.0.0.1:10800 -i /etc/ssh/backup_proxy_key -o StrictHostKeyChecking=no \
  -o UserKnownHostsFile=/dev/null -o ExitOnForwardFailure=yes customer@127.0.0.1 </dev/null >/dev/null 2>&1 &
echo $! > /run/backup-socks.pid
touch /var/log/backup-tinyproxy.log; chown nobody /var/log/backup-tinyproxy.log
tinyproxy -c "$here/tinyproxy.conf"
