#!/bin/sh
# Installs Mono, MariaDB and MariaDB's ODBC driver from Debian's packages, registers the driver
# under the name that MySQLFunctions asks for, starts MariaDB, gives root the password written in
# MySQLFunctions and loads schema.sql. Run as root.
set -e
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
if ! command -v mono >/dev/null || ! command -v mysqld >/dev/null || [ ! -e /usr/lib/x86_64-linux-gnu/odbc/libmaodbc.so ]; then
    apt-get update -qq
    apt-get install -y -qq mariadb-server odbc-mariadb unixodbc mono-complete >/dev/null
fi
grep -q '^\[MySQL ODBC 5.1 Driver\]' /etc/odbcinst.ini 2>/dev/null || printf '\n[MySQL ODBC 5.1 Driver]\nDriver=libmaodbc.so\n' >> /etc/odbcinst.ini
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
PASSWORD=$(sed -n 's/.*MySQL_Password = "\(.*\)";.*/\1/p' src/MySQLFunctions.cs)
mysql -uroot -e "ALTER USER 'root'@'localhost' IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('$PASSWORD')"
mysql -uroot < schema.sql
echo "setup done"
