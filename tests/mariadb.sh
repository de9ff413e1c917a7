#!/usr/bin/env bash
# Sourced: unless TOAD_MARIADB names a server, starts a throwaway MariaDB on 127.0.0.1:3307 (when none runs there) and points TOAD_MARIADB at it.
if [ -z "${TOAD_MARIADB:-}" ]; then
	export TOAD_MARIADB="Server=127.0.0.1;Port=3307;User ID=root;SslMode=None"
	if ! mysqladmin --protocol=tcp -h127.0.0.1 -P3307 -uroot ping >/dev/null 2>&1; then
		data=$(mktemp -d /tmp/toad-mariadb.XXXXXX)
		mariadb-install-db --no-defaults --datadir="$data" --user=root --auth-root-authentication-method=normal >"$data.log" 2>&1 || { cat "$data.log"; return 1; }
		(mariadbd --no-defaults --datadir="$data" --user=root --bind-address=127.0.0.1 --port=3307 --socket="$data.sock" --log-error="$data.err" &)
		for i in $(seq 60); do
			mysqladmin --protocol=tcp -h127.0.0.1 -P3307 -uroot ping >/dev/null 2>&1 && break
			sleep 1
		done
		mysqladmin --protocol=tcp -h127.0.0.1 -P3307 -uroot ping || { cat "$data.err"; return 1; }
	fi
fi
