#!/usr/bin/env bash
# Runs every scenario of PlayerSmokeScreenshot's RunScenario switch through the player host, each with
# its own persistent-data dir and PNG, and prints one line per scenario: name, exit code, PNG written,
# and the caption it shows with ShowSmokeMessage (the HUD's top status line carries it after its first
# " / "). A scenario is ok when it exits 0, writes its PNG, logs no error or exception and, if its case
# sets a caption, shows one. Usage: tools/smoke-all.sh [NAME...]; OUT=DIR keeps PNGs and logs there.
set -euo pipefail
cd "$(dirname "$0")/.."
src=003_RiseOfAgesUnity/src/PlayerSmokeScreenshot.cs
out=${OUT:-$(mktemp -d)}; mkdir -p "$out"
dotnet build stubs/UnityPlayer -c Release -nologo -v q >"$out/build.log" || { cat "$out/build.log"; exit 1; }
export player=$PWD/stubs/UnityPlayer/bin/Release/net10.0/UnityPlayer.dll out
# "name caption": each case label of RunScenario; 1 if its body shows a caption with ShowSmokeMessage,
# 2 if it then hides the HUD for a clean shot, 0 if it sets none.
cases=$(awk '/IEnumerator RunScenario\(/{on=1} on && /default:/{on=0}
  on && /case "/{split($0, a, "\""); n[++c] = a[2]} on && /ShowSmokeMessage/{m[c] = 1}
  on && /SetHudVisibleForSmokeProof\(false\)/{h[c] = 1} END{for (i = 1; i <= c; i++) print n[i], m[i] * (1 + h[i])}' "$src")
[ $# -gt 0 ] && cases=$(grep -wFf <(printf '%s\n' "$@") <<<"$cases")
run() {
    local d=$out/$1
    mkdir -p "$d/data"
    RISE_OF_AGES_PERSISTENT_DATA_PATH=$d/data timeout 900 dotnet "$player" --frames 6000 \
        --riseofages-smoke-screenshot "$d/shot.png" --riseofages-smoke-scenario "$1" >"$d/stdout" 2>"$d/stderr"
    echo $? >"$d/rc"
}
export -f run
cut -d' ' -f1 <<<"$cases" | xargs -P "$(nproc)" -I{} bash -c 'run {} || true'
ok=0
while read -r name caption; do
    d=$out/$name rc=$(cat "$out/$name/rc")
    png=no; [ -s "$d/shot.png" ] && png=yes
    msg=$(awk '/^--- visible texts/{on = /screenshot/} on && /  \|  тик [0-9]+  \|  / && (i = index($0, " / ")){print substr($0, i + 3); exit}' "$d/stdout")
    err=$(grep -m1 -E 'Error:|Exception' "$d/stderr" | cut -c1-160 || true)
    if [ "$rc" = 0 ] && [ $png = yes ] && [ -z "$err" ] && { [ "$caption" != 1 ] || [ -n "$msg" ]; }; then
        ok=$((ok + 1)) verdict=ok
    else verdict=FAIL; fi
    [ "$caption" = 0 ] && msg="(no caption: the case sets none)"
    [ "$caption" = 2 ] && msg="(caption set, then the HUD hidden for a clean shot)"
    printf '%-4s %-32s exit %-3s png %-3s %s%s\n' "$verdict" "$name" "$rc" "$png" "$msg" "${err:+  [stderr: $err]}"
done <<<"$cases"
echo "$ok of $(wc -l <<<"$cases") ok (logs and PNGs in $out)"
