#!/usr/bin/env bash
# The install step: does here what the product's installer did on Windows.
#   install.sh [root]     (default root: /opt/program; run as root)
# Installs the Debian packages the product needs, builds, copies the programs and plug-ins into the product root,
# lays out the root's folders, links the embedded Firebird client, seeds the registry values the code reads (Mono's
# registry, HKLM under /etc/mono/registry) and creates the Firebird databases that no code creates.
set -euo pipefail
cd "$(dirname "$0")"
ROOT="$(realpath -m "${1:-/opt/program}")"

packages="mono-complete xvfb firebird3.0-server-core libfbclient2 firebird3.0-utils cups printer-driver-cups-pdf"
missing=""
for p in $packages; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update
  apt-get install -y $missing
fi

dotnet build Program.sln -nologo -v q

# Programs and plug-ins, flat in the root.
mkdir -p "$ROOT"
for out in */bin/Debug/net48 stubs/*/bin/Debug/net48; do
  case "$out" in tests/*) continue ;; esac
  cp -a "$out"/. "$ROOT"/
done

# The root's folders.
for d in Data/Templates data/databases archive/DBCache archive/MigrationCache wsapi/out in out/administration \
         WebUI/temp logs; do
  mkdir -p "$ROOT/$d"
done

# The attendant's settings: its plug-ins and the WCF services it publishes (kept when already there).
if [ ! -f "$ROOT/asettings.xml" ]; then
  cat > "$ROOT/asettings.xml" <<'XML'
<?xml version="1.0" encoding="utf-8"?>
<Plugins>
  <Plugin Enabled="true"><Path>Plugins.WebClientCleaner.dll</Path></Plugin>
  <Plugin Enabled="true"><Path>LANDETRO.DorneNix.Plugins.Mailer.dll</Path>
    <Service>LANDETRO.DorneNix.Plugins.Mailer.MailerService</Service>
    <Contract>LANDETRO.DorneNix.Plugins.Mailer.Base.IMailer</Contract><Name>Mailer</Name><Port>8201</Port></Plugin>
</Plugins>
XML
fi
# The directory stand-in, one entry per contract (added to a settings file that lacks them).
if ! grep -q "LANDETRO.Directory.API.IManagement" "$ROOT/asettings.xml"; then
  sed -i '/<\/Plugins>/d' "$ROOT/asettings.xml"
  cat >> "$ROOT/asettings.xml" <<'XML'
  <Plugin Enabled="true"><Path>Directory.StandIn.dll</Path><Service>Directory.StandIn.DirectoryService</Service>
    <Contract>LANDETRO.Directory.API.IManagement</Contract><Name>DirectoryManagement</Name><Port>8202</Port></Plugin>
  <Plugin Enabled="true"><Path>Directory.StandIn.dll</Path><Service>Directory.StandIn.DirectoryService</Service>
    <Contract>LANDETRO.Directory.API.ISecurity</Contract><Name>DirectorySecurity</Name><Port>8203</Port></Plugin>
</Plugins>
XML
fi

# Embedded Firebird: the code loads <root>fbembed.dll as its client library.
ln -sfn "$(ls /usr/lib/*/libfbclient.so.2 | head -n 1)" "$ROOT/fbembed.dll"

# Registry values the code reads.
csharp -e '
var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
var product = hklm.CreateSubKey(@"Software\LANDETRO Fax & Voice\DorneNix");
product.SetValue("PATH", "'"$ROOT"'");
product.SetValue("MajorVer", 20, Microsoft.Win32.RegistryValueKind.DWord);
var config = product.CreateSubKey("Config");
config.SetValue("language", "english");
config.SetValue("UserMode", 4, Microsoft.Win32.RegistryValueKind.DWord);
config.SetValue("Debug", 1, Microsoft.Win32.RegistryValueKind.DWord);
config.SetValue("LOGDIR", "'"$ROOT"'/logs");
config.Close();
product.Close();
'

# Printing (032 print_img): CUPS with the CUPS-PDF printer "PDF" as the default destination; a printed page
# becomes a PDF in ~/PDF of the user who prints (Out in /etc/cups/cups-pdf.conf; /root/PDF for root).
service cups start >/dev/null
for i in $(seq 30); do lpstat -r 2>/dev/null | grep -q "scheduler is running" && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF

# Firebird databases that no code creates, with their schema files (run in order). A database that an
# earlier install created before its schema shipped (no tables) is made anew.
create_db() {
  local file="$1"; shift
  if [ -f "$file" ] && [ $# -gt 0 ] && echo "SELECT COUNT(*) FROM RDB\$RELATIONS WHERE RDB\$SYSTEM_FLAG = 0;" \
       | isql-fb -q -user SYSDBA "$file" | grep -qE '^ +0 *$'; then
    rm -f "$file"
  fi
  [ -f "$file" ] && return 0
  { echo "CREATE DATABASE '$file' USER 'SYSDBA' PAGE_SIZE 8192 DEFAULT CHARACTER SET UTF8;"
    [ $# -gt 0 ] && cat "$@"
    echo "COMMIT;"; } | isql-fb -q
}
create_db "$ROOT/data/databases/usrmng.fdb" 040_LANDETROCommonUserManagement/usrmng.sql \
  062_LANDETRODorneNixUserManagementService/usrmng.sql

echo "installed into $ROOT"
