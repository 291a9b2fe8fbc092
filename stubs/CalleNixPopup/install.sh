#!/bin/sh
# Publishes the CalleNixPopup stand-in and puts an executable named CalleNixPopup on the PATH,
# because QtPopUpCaller starts "CalleNixPopup" by name. Run as root (default PREFIX=/usr/local),
# or set PREFIX to a writable prefix whose bin/ is on the PATH of the session running UICaller.
set -eu
HERE=$(cd "$(dirname "$0")" && pwd)
PREFIX=${PREFIX:-/usr/local}
LIBDIR="$PREFIX/lib/callenix-popup-stub"
DOTNET=$(readlink -f "$(command -v dotnet)")

dotnet publish "$HERE/CalleNixPopup.csproj" -c Release -p:UseAppHost=false -o "$HERE/bin/publish" --nologo -v quiet
mkdir -p "$LIBDIR" "$PREFIX/bin"
rm -rf "$LIBDIR"/*
cp -r "$HERE/bin/publish/." "$LIBDIR/"
chmod -R a+rX "$LIBDIR"
cat > "$PREFIX/bin/CalleNixPopup" <<WRAP
#!/bin/sh
exec "$DOTNET" "$LIBDIR/CalleNixPopup.dll" "\$@"
WRAP
chmod 755 "$PREFIX/bin/CalleNixPopup"
echo "Installed $PREFIX/bin/CalleNixPopup -> $LIBDIR/CalleNixPopup.dll"
