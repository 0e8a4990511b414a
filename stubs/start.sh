#!/bin/bash
# Builds ZalraRex and both stand-ins, lays out DIR (default /tmp/obvirex) with BRILAVIO32/, writes
# the registry values that are missing (OBVIREX_SYS_DIRECTORY always) and runs ZalraRex.exe.
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
export DIR=$(realpath -m "${1:-/tmp/obvirex}")
mkdir -p "$DIR/BRILAVIO32"
# Mono changes to the working directory "DIR/BRILAVIO32\" (see README): this link makes it work.
ln -sfn BRILAVIO32 "$DIR/BRILAVIO32\\"
dotnet build -nologo -v q "$ROOT/src" -o "$DIR"
dotnet build -nologo -v q "$ROOT/stubs/ErrorThrower" -o "$DIR/BRILAVIO32"
dotnet build -nologo -v q "$ROOT/stubs/ARSTSerialPortHost" -o "$DIR/BRILAVIO32"
cat > "$DIR/registry.cs" <<'CS'
using Microsoft.Win32;
var Root = @"HKEY_CURRENT_USER\OBVIREX_SYSTEM_DATA";
Registry.SetValue(Root, "OBVIREX_SYS_DIRECTORY", Environment.GetEnvironmentVariable("DIR"));
foreach (var V in new[] {
    new[] { @"\OBVIREX_System_Config\ZalraRex_Config", "SerialPortHostEXEName", "ARSTSerialPortHost" },
    new[] { @"\OBVIREX_Settings\Настройки электропитания", "ShutdownTimeOut", "30" },
    new[] { @"\OBVIREX_Dyn_Data\ARSTSerialPortHost_Data\INPUT", "SProtocolName", "" },
    new[] { @"\OBVIREX_Dyn_Data\ARSTSerialPortHost_Data\INPUT", "SProtData", "" },
    new[] { @"\OBVIREX_Dyn_Data\ARSTSerialPortHost_Data\OUTPUT", "SerialWriteToHWLine", "" },
    new[] { @"\OBVIREX_Dyn_Data\SCP - Obvirex's Control Panel_Data", "IsCSCPP", "FALSE" } })
    if (Registry.GetValue(Root + V[0], V[1], null) == null)
        Registry.SetValue(Root + V[0], V[1], V[2]);
CS
csharp "$DIR/registry.cs"
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then exec xvfb-run -a mono "$DIR/ZalraRex.exe"; fi
exec mono "$DIR/ZalraRex.exe"
