#!/usr/bin/env bash
# ./run.sh test     installs Mono when it is missing, builds everything and runs the tests
# ./run.sh example  builds and runs the example
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi

case "${1:-test}" in
    test)
        dotnet build SailPlayPlugin.slnx -c Release
        packages="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
        mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
            tests/SailPlayPlugin.Tests/bin/Release/net48/SailPlayPlugin.Tests.dll
        ;;
    example)
        dotnet build example/SailPlayPlugin.Example.csproj -c Release
        mono example/bin/Release/net48/SailPlayPlugin.Example.exe
        ;;
    *)
        echo "usage: ./run.sh test|example" >&2
        exit 2
        ;;
esac
