#!/usr/bin/env bash
# The program's three jobs, run with mono on the X display (xvfb-run), every message box answered with OK.
cd "$(dirname "$0")/.."
t=$(mktemp -d); pass=0; fail=0
openssl req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -subj "/CN=JALNORIO CA" -days 3650 -outform DER -out $t/rootca.crt 2>/dev/null
openssl x509 -inform DER -in $t/rootca.crt -out $t/rootca.pem
python3 stubs/certserver.py 8765 $t/rootca.crt 2>$t/log & trap "kill $!" EXIT
sleep 1

# run CASE PORT: the program with a store of its own, OK pressed on each new box; boxes is -1 if it is still running after 30 s; rc its exit code
run() {
  export XDG_CONFIG_HOME=$t/$1; trust=$t/$1/.mono/certs/Trust; mkdir -p $trust; : > $t/log
  [ $1 = installed ] && cert-sync --user $t/rootca.pem >/dev/null
  http_proxy=http://127.0.0.1:$2 mono src/bin/Release/net48/Program.exe & p=$!
  seen=; boxes=0
  for i in $(seq 60); do
    kill -0 $p 2>/dev/null || break
    for w in $(xdotool search --onlyvisible --name '^OK$'); do
      [[ " $seen " == *" $w "* ]] || { seen="$seen $w"; boxes=$((boxes+1)); }
      xdotool mousemove --window $w 5 5 click 1
    done
    sleep 0.5
  done
  kill $p 2>/dev/null && boxes=-1; wait $p; rc=$?
  requests=$(grep -c '"GET' $t/log)
}
check() { if [ $rc = 0 ] && eval "$1"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL $case: boxes=$boxes requests=$requests exit=$rc"; fi; }

case=install; run $case 8765
check '[ $boxes = 2 ] && [ $requests = 1 ] && cmp -s $trust/*.cer $t/rootca.crt'
case=installed; run $case 8765
check '[ $boxes = 1 ] && [ $requests = 0 ]'
case=fails; run $case 9
check '[ $boxes = 1 ] && [ -z "$(ls $trust)" ]'

echo "$pass passed, $fail failed"
[ $fail = 0 ]
