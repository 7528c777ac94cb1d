#!/usr/bin/env bash
# Builds a newer launcher (a Release build of this host with Application.version = VERSION), packs it
# as a 7z archive into the stand-in server's launcher folder, and writes its version entry
# launcher_v<VERSION>_full.json (size and lower-case hex SHA-256 of the archive) and launcher_index.json.
# Usage: examples/LauncherHost/make-update.sh 2.0.0   (needs 7z, from Debian's p7zip-full)
set -euo pipefail
version=${1:?usage: make-update.sh VERSION}
here=$(cd "$(dirname "$0")" && pwd)
data="$here/../../stubs/server/data/launcher"
out="$here/bin/Release/net48"
name="CalviTor_v$version.7z"

dotnet build "$here/LauncherHost.csproj" -c Release -p:InformationalVersion="$version" -nologo -v q
rm -f "$data/$name"
# Filters off: plain LZMA2, which the PreLauncher's extractor reads.
(cd "$out" && 7z a -t7z -mf=off "$data/$name" . > /dev/null)

hash=$(sha256sum "$data/$name" | cut -d' ' -f1)
size=$(stat -c %s "$data/$name")
printf '{"fileName": "%s", "version": "%s", "hash": "%s", "size": "%s", "date": "%s"}\n' \
    "$name" "$version" "$hash" "$size" "$(date -u +%F)" > "$data/launcher_v${version}_full.json"

entries=("$data"/launcher_v*_full.json)
{
    echo '{"versions": ['
    for i in "${!entries[@]}"; do
        printf '    %s%s\n' "$(cat "${entries[$i]}")" "$([ "$i" -lt $((${#entries[@]} - 1)) ] && echo ,)"
    done
    echo ']}'
} > "$data/launcher_index.json"
echo "$name: $size bytes, sha256 $hash"
