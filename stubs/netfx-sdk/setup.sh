# Stand-in for a .NET Framework SDK install: csc.exe (Mono's mcs), wsdl.exe (Mono's wsdl) and the registry values naming them.
# Usage: bash setup.sh DIR   (writes HKLM\SOFTWARE\Microsoft\.NETFramework into Mono's registry, under $MONO_REGISTRY_PATH when set)
set -e
dir=$(realpath -m "${1:?usage: setup.sh DIR}")
lib=$(realpath "$(dirname "$(readlink -f "$(command -v mono)")")/../lib/mono/4.5")
mkdir -p "$dir/Framework/v4.0.30319" "$dir/SDK/v2.0/Bin"
ln -sf "$lib/mcs.exe" "$dir/Framework/v4.0.30319/csc.exe"
ln -sf "$lib/wsdl.exe" "$dir/SDK/v2.0/Bin/wsdl.exe"
csharp -e "var key = @\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\.NETFramework\";
Microsoft.Win32.Registry.SetValue(key, \"InstallRoot\", @\"$dir/Framework/\");
Microsoft.Win32.Registry.SetValue(key, \"sdkInstallRootv2.0\", @\"$dir/SDK/v2.0/\");"
