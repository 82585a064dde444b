#!/bin/bash
# Builds src, then runs it as a user would: typing through a fifo, fetching with curl.
d=$(mktemp -d)
dotnet build "$(dirname "$0")/../src" -o $d/out >/dev/null || exit 1
mkdir -p $d/site/bin && printf hi >$d/site/index.html
p=0 f=0
ok() { if eval "$2"; then p=$((p+1)); else f=$((f+1)); echo "FAIL: $1"; fi; }
run() { # types $1, waits for $2
    mkfifo $d/in; (cd $d/site/bin && exec timeout 30 $d/out/PortableWebServer <$d/in >$d/o) & pid=$!
    exec 3>$d/in; echo "$1" >&3; rm $d/in
    for i in {1..50}; do grep -q "$2" $d/o && break; sleep .2; done
    ok "prints $2" "grep -q '$2' $d/o"
}
run 8093 'Started at Port 8093'
ok "serves a folder's index.html" '[ "$(curl -s -w " %{content_type}" localhost:8093/)" = "hi text/html" ]'
ok "404 for a missing file" '[ $(curl -s -o /dev/null -w %{http_code} localhost:8093/none) = 404 ]'
echo '\q' >&3
ok 'ends on \q' "timeout 5 tail --pid=$pid -f /dev/null"
run x 'not in a correct format'
exec 3>&-; wait; rm -r $d
echo "$p passed, $f failed"
[ $f = 0 ]
