#!/usr/bin/env bash
# Runs a command, from this folder, with the hosts that App.config names started on 127.0.0.1,
# and stops them after it: the SQL Server stand-in (stubs/sqlserver.py), the UploadPhoto
# stand-in (stubs/uploadphoto.py) and the FTP server pyftpdlib. Their data stays in run/.
set -u
cd "$(dirname "$0")"
export HOSTS_DIR="$PWD/run"
mkdir -p run/Fotos run/ftp run/uploadphoto
python=/usr/bin/python3
$python stubs/sqlserver.py 1433 run/erp.db valrevio valrevio & pids=$!
$python stubs/uploadphoto.py 8085 run/uploadphoto valrevio valrevio 1000 & pids="$pids $!"
$python -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d run/ftp -u valrevio -P valrevio 2>run/ftp.log & pids="$pids $!"
trap 'kill $pids 2>/dev/null' EXIT
for port in 1433 8085 2121; do
    for try in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
"$@"
