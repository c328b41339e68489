#!/usr/bin/env bash
# The install step: does here what the product's installer did on Windows.
#   install.sh [root]     (default root: /opt/program; run as root)
# Installs the Debian packages the product needs, builds, copies the programs and plug-ins into the product root,
# lays out the root's folders, links the embedded Firebird client, seeds the registry values the code reads (Mono's
# registry, HKLM under /etc/mono/registry) and creates the Firebird databases that no code creates.
set -euo pipefail
cd "$(dirname "$0")"
ROOT="$(realpath -m "${1:-/opt/program}")"

packages="mono-complete xvfb firebird3.0-server-core libfbclient2 firebird3.0-utils cups printer-driver-cups-pdf gcc"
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
         WebUI/temp logs WSAPI; do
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

# The user's services: settings, report options, address books (added to a settings file that lacks them).
if ! grep -q "LANDETRO.DorneNix.WCF.User.ServiceObjects.IUserSettings" "$ROOT/asettings.xml"; then
  sed -i '/<\/Plugins>/d' "$ROOT/asettings.xml"
  cat >> "$ROOT/asettings.xml" <<'XML'
  <Plugin Enabled="true"><Path>LANDETRO.DorneNix.WCF.User.Service.dll</Path><Service>LANDETRO.DorneNix.WCF.User.Service.UserSettingsService</Service>
    <Contract>LANDETRO.DorneNix.WCF.User.ServiceObjects.IUserSettings</Contract><Name>UserSettings</Name><Port>8204</Port></Plugin>
  <Plugin Enabled="true"><Path>LANDETRO.DorneNix.WCF.User.Service.dll</Path><Service>LANDETRO.DorneNix.WCF.User.Service.UserReportOptionsService</Service>
    <Contract>LANDETRO.DorneNix.WCF.User.ServiceObjects.IUserReportOptions</Contract><Name>UserReportOptions</Name><Port>8205</Port></Plugin>
  <Plugin Enabled="true"><Path>LANDETRO.DorneNix.WCF.User.Service.dll</Path><Service>LANDETRO.DorneNix.WCF.User.Service.UserAddressBookService</Service>
    <Contract>LANDETRO.DorneNix.WCF.User.ServiceObjects.IAddressBook</Contract><Name>UserAddressBook</Name><Port>8206</Port></Plugin>
</Plugins>
XML
fi

# The report scheduler (added to a settings file that lacks it).
if ! grep -q "LANDETRO.DorneNix.WCF.Reporting.ServiceObjects.IReportScheduler" "$ROOT/asettings.xml"; then
  sed -i '/<\/Plugins>/d' "$ROOT/asettings.xml"
  cat >> "$ROOT/asettings.xml" <<'XML'
  <Plugin Enabled="true"><Path>LANDETRO.DorneNix.WCF.ReportScheduler.Service.dll</Path><Service>LANDETRO.DorneNix.WCF.ReportScheduler.Service.PluginMain</Service>
    <Contract>LANDETRO.DorneNix.WCF.Reporting.ServiceObjects.IReportScheduler</Contract><Name>ReportScheduler</Name><Port>8207</Port></Plugin>
</Plugins>
XML
fi

# The archiver plug-in (added to a settings file that lacks it).
if ! grep -q "Plugins.Archiver.dll" "$ROOT/asettings.xml"; then
  sed -i 's#</Plugins>#  <Plugin Enabled="true"><Path>Plugins.Archiver.dll</Path></Plugin>\n</Plugins>#' "$ROOT/asettings.xml"
fi

# The fax and SMS web services (WSAPI plug-in, its own configuration file beside it).
if ! grep -q "LANDETRO.FM.ML.WSAPI.Host.dll" "$ROOT/asettings.xml"; then
  sed -i 's#</Plugins>#  <Plugin Enabled="true"><Path>LANDETRO.FM.ML.WSAPI.Host.dll</Path></Plugin>\n</Plugins>#' "$ROOT/asettings.xml"
fi

# The configuration store (its stand-in's file): the Firebird archive connection, as the archiving setup
# screens write it.
archive_rule='  <rule type="archiveconnections" key="archive"><value name="id" int="false">archive</value>
    <value name="Archive_Enabled" int="true">1</value><value name="Archive_Password" int="false"></value>
    <value name="Archive_UserName" int="false">LANDETRO</value><value name="Archive_DataBase" int="false"></value>
    <value name="Archive_Server" int="false">'"$ROOT"'/archive/FM_ARCHIVING.FDB</value>
    <value name="Archive_Locked" int="true">0</value><value name="Archive_NextWarning" int="true">0</value>
    <value name="Archive_DataStoreType" int="true">1</value></rule>'
[ -f "$ROOT/configdb.xml" ] || printf '<?xml version="1.0" encoding="utf-8"?>\n<rules>\n</rules>\n' > "$ROOT/configdb.xml"
if ! grep -q 'key="archive"' "$ROOT/configdb.xml"; then
  sed -i -e 's#<rules */>#<rules>#' -e '/<\/rules>/d' "$ROOT/configdb.xml"
  printf '%s\n</rules>\n' "$archive_rule" >> "$ROOT/configdb.xml"
fi

# Embedded Firebird: the code loads <root>fbembed.dll as its client library. The attendant's plug-ins and services,
# the tools and the tests open the same databases from their own processes: the engine runs as SuperClassic, which
# shares a database between processes (the default, Super, locks it to the first one).
ln -sfn "$(ls /usr/lib/*/libfbclient.so.2 | head -n 1)" "$ROOT/fbembed.dll"
sed -i 's/^#\?ServerMode = .*/ServerMode = SuperClassic/' /etc/firebird/3.0/firebird.conf
# Firebird 3.0.11 opens its shared-memory files (lock, monitor) with a loop that repeats fstat for as long as errno
# says EINTR, even when fstat succeeded; under Mono a thread's errno is often left at EINTR by an interrupted wait, and
# that thread then spins for good, holding the engine's global lock (/tmp/firebird/fb_init) so that every process
# waits. A preloaded fstat64 clears errno when it succeeds.
mkdir -p /usr/local/lib
printf '%s\n' '#define _GNU_SOURCE' '#include <errno.h>' '#include <fcntl.h>' '#include <sys/stat.h>' \
  'int fstat64(int fd, struct stat64 *buf) { int rc = fstatat64(fd, "", buf, AT_EMPTY_PATH); if (rc == 0) errno = 0; return rc; }' \
  > /tmp/fstat-errno.c
gcc -shared -fPIC -O2 -o /usr/local/lib/fstat-errno.so /tmp/fstat-errno.c
grep -qx /usr/local/lib/fstat-errno.so /etc/ld.so.preload 2>/dev/null || echo /usr/local/lib/fstat-errno.so >> /etc/ld.so.preload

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

# Firebird databases that no code creates, with their schema files (run in order). A schema file that creates
# tables runs when its first table is missing, so a later install adds the tables of schema files shipped since; one
# that only adds rows runs when the database had no tables yet.
create_db() {
  local file="$1"; shift
  [ -f "$file" ] || echo "CREATE DATABASE '$file' USER 'SYSDBA' PAGE_SIZE 8192 DEFAULT CHARACTER SET UTF8;" | isql-fb -q
  local empty=0 schema table
  no_table "$file" "RDB\$SYSTEM_FLAG = 0" && empty=1
  for schema in "$@"; do
    table=$(grep -oiE -m1 'CREATE TABLE +[A-Za-z_0-9]+' "$schema" | awk '{print toupper($3)}' || true)
    if { [ -n "$table" ] && no_table "$file" "RDB\$RELATION_NAME = '$table'"; } || { [ -z "$table" ] && [ $empty = 1 ]; }; then
      { cat "$schema"; echo "COMMIT;"; } | isql-fb -q -user SYSDBA "$file"
    fi
  done
}
# True when no table of the database meets the condition.
no_table() {
  echo "SELECT COUNT(*) FROM RDB\$RELATIONS WHERE $2;" | isql-fb -q -user SYSDBA "$1" | grep -qE '^ +0 *$'
}
create_db "$ROOT/data/databases/usrmng.fdb" 040_LANDETROCommonUserManagement/usrmng.sql \
  062_LANDETRODorneNixUserManagementService/usrmng.sql 021_LANDETRODorneNixSettingsDataLaye/usrmng.sql \
  054_LANDETRODorneNixAddressBookDataL/usrmng.sql
# The archive and reporting databases of the archive connection that the configuration store holds.
S=004_LANDETRO/src/LANDETRO/DorneNix/Archiving/DataLayer/Scripts
create_db "$ROOT/archive/FM_REPORTING.FDB" $S/FB_archiving_create.sql $S/FB_reporting_create.sql
create_db "$ROOT/archive/FM_ARCHIVING.FDB" $S/FB_archiving_create.sql
create_db "$ROOT/WSAPI/WSAPI.fdb" 055_LANDETROFMMLWSAPIDBEngineFB/WSAPI.sql
# A web-service database made before the sending faxes recorded their owner gets that column.
if no_table "$ROOT/WSAPI/WSAPI.fdb" "RDB\$RELATION_NAME = 'SENDING_FAXES' AND EXISTS (SELECT 1 FROM RDB\$RELATION_FIELDS F
    WHERE F.RDB\$RELATION_NAME = 'SENDING_FAXES' AND F.RDB\$FIELD_NAME = 'USERNAME')"; then
  echo "ALTER TABLE SENDING_FAXES ADD USERNAME VARCHAR(255); COMMIT;" | isql-fb -q -user SYSDBA "$ROOT/WSAPI/WSAPI.fdb"
fi

echo "installed into $ROOT"
