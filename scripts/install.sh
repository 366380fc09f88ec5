#!/bin/bash
# Installs what the site needs from Debian's packages, when it is missing.
set -e
pkgs="mono-complete mono-fastcgi-server4 nginx-light fonts-liberation fonts-dejavu-core poppler-utils"
missing=""
for p in $pkgs; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
