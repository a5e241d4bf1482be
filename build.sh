#!/usr/bin/env bash
# Builds QuickFix, its stand-ins and its tests, first installing the Debian packages that the
# build and the run need when they are missing.
#   ./build.sh        build only
#   ./build.sh test   build, then run the tests under Mono inside Xvfb
#   ./build.sh start  build, then start the program (inside Xvfb when there is no display)
set -euo pipefail
cd "$(dirname "$0")"

missing=()
for package in mono-complete libgdiplus xvfb xauth gcc; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    sudo=$([ "$(id -u)" = 0 ] || echo sudo)
    $sudo apt-get update
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y "${missing[@]}"
fi

export MONO_IOMAP=all
case "${1:-}" in
    test)
        dotnet build tests/QuickFix.Tests/QuickFix.Tests.csproj
        packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
        cd tests/QuickFix.Tests/bin/Debug/net48
        xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" QuickFix.Tests.dll -parallel none -noappdomain
        ;;
    start)
        dotnet build src/QuickFix.csproj
        if [ -n "${DISPLAY:-}" ]; then mono src/bin/Debug/net48/QuickFix.exe; else xvfb-run -a mono src/bin/Debug/net48/QuickFix.exe; fi
        ;;
    *)
        dotnet build tests/QuickFix.Tests/QuickFix.Tests.csproj
        ;;
esac
