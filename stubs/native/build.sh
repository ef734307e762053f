#!/bin/bash
# Builds the native stand-in DLLs into stubs/native/bin/ (64-bit Windows, mingw-w64 cross
# compiler) and checks that each exports its entry points.
set -e

dir="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$dir/bin"

# build NAME "EXPORTS" [LIBS...]
build()
{
    local name="$1" exports="$2"
    shift 2
    x86_64-w64-mingw32-gcc -shared -O2 -s -static-libgcc -o "$dir/bin/$name.dll" "$dir/$name.c" "$@"
    local table
    table="$(x86_64-w64-mingw32-objdump -p "$dir/bin/$name.dll")"
    echo "$name.dll:"
    for e in $exports; do
        if ! grep -qE "\] $e\$" <<< "$table"; then
            echo "  missing export: $e" >&2
            exit 1
        fi
        echo "  $e"
    done
}

build PQAirScreenxvt "PQEntry0 PQEntry1 PQEntry4 PQEntry5 PQEntry7 GetImageFingerPrint"
build PQAM "Muxing_WriteHeader Muxing_WriteFrame Muxing_WriteTrailer"
build PQVirutalDigitizerDll "fnInitPQVirutalDigitizerDll fnActionWindowFormat"
build GDICaptureDLL "CreateGDIResource CaptureOneFrame GetData" -lgdi32 -luser32
