using System;
using System.Security.Cryptography;
using System.Text;

namespace norvenor.DesktopApp.ShellExtension
{
    internal class WDSystemIdentifier
    {
        public static string Identifier
        {
            get
            {
                var machineGuid = GetMachineGuid();
                //
                // Needed as a workaround for generating the same Identifier when a user over remote desktop.
                // Without this any users logging in over remote desktop to a machine that already had a different user logged in would generate the same Identifier
                // which would then cause DALMEVIA sync to operate as the first user until that user logged off (At which point, things would work again as the new user, until next login).
                //
                // With this, as the uid will be different for each user, the generated identifier will also be different for each user.
                //
                var uid = Uid();

                // The "+" separator is part of the hashed input; changing it or the order changes
                // every identifier.
                var concatenatedString = string.Format("{0}+{1}", machineGuid,uid);
                // Generate digest from concatenated resource.
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(concatenatedString));

                    // Convert digest to string representation.
                    StringBuilder sBuilder = new StringBuilder();

                    // Two lowercase hex digits per byte give 32 characters for the 16-byte MD5
                    // digest.
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sBuilder.Append(hash[i].ToString("x2"));
                    }
                    return sBuilder.ToString();
                }
            }
        }

        private static string Uid()
        {
            try
            {
                return System.Security.Principal.WindowsIdentity.GetCurrent().User.Value;
            }
            catch (Exception ex)
            {
                //should not happen but just to be paranoid lets log if it does.
                Common.Logger.LogError("Failed to get user id.",ex);
                // The fallback is a name, not a SID, so the same user gets a different identifier
                // than on success.
                return Environment.UserDomainName + "\\" + Environment.UserName;
            }
        }

        private static string GetMachineGuid()
        {
            // Picks the native registry view so a 32-bit process on 64-bit Windows reads the real
            // key, not the redirected WOW6432Node copy.
            var registryView = Environment.Is64BitOperatingSystem ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32;
            using (var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, registryView))
            using (var key = hive.OpenSubKey(@"Software\Microsoft\Cryptography"))
            {
                // A missing key or value yields an empty machine part, so the identifier then
                // depends on the user alone.
                if (key == null)
                    return string.Empty;

                var machineGuid = key.GetValue("MachineGuid");
                return machineGuid != null ? machineGuid.ToString() : string.Empty;
            }
        }
    }
}
