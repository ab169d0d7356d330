#!/usr/bin/env bash
# Installs the site's Debian packages, starts Firebird 3 with SYSDBA's password set to the one in the
# code's connection string, creates the database from schema.sql once and maps the code's name to it.
set -e
cd "$(dirname "$0")"
packages="mono-complete mono-fastcgi-server4 nginx-light firebird3.0-server"
if ! dpkg -s $packages > /dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y --no-install-recommends $packages
fi
password=$(grep -o 'password=[^"]*' ../src/System.cs | cut -d= -f2)
database=/var/lib/firebird/3.0/data/IB_BIBL.gdb
alias='C:\BiblData\IB_BIBL.gdb'
grep -qF "$alias =" /etc/firebird/3.0/databases.conf || echo "$alias = $database" >> /etc/firebird/3.0/databases.conf
service firebird3.0 start
. /etc/firebird/3.0/SYSDBA.password
if [ "$ISC_PASSWORD" != "$password" ]; then
    gsec -user SYSDBA -password "$ISC_PASSWORD" -modify SYSDBA -pw "$password"
    sed -i "s/^ISC_PASSWORD=.*/ISC_PASSWORD=\"$password\"/" /etc/firebird/3.0/SYSDBA.password
fi
if [ ! -f $database ]; then
    { echo "create database 'localhost:$database' user 'SYSDBA' password '$password' default character set UTF8;"; cat schema.sql; } | isql-fb -q
fi
