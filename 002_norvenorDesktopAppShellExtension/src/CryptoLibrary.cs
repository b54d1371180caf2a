/*
 * Produces two values used to authenticate a request: a random 32-bit nonce, and an HMAC-SHA256
 * over the nonce and request body. The HMAC is keyed with a secret read from a JSON settings file
 * in the user's profile. CalculateHMAC does not make its own nonce; it signs whatever value it is
 * given. Both public methods catch their own exceptions and report failure by return value: 0 for
 * the nonce and null for the HMAC.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using norvenor.DesktopApp.Common;

namespace norvenor.DesktopApp.ShellExtension
{
    public static class CryptoLibrary
    {
        /// <summary>
        /// Together with the settings filename this gives the path &lt;user
        /// profile&gt;/.norvenor/system-data.json.
        /// </summary>
        const string APP_DIR = ".norvenor";
        const string SYSTEM_SETTINGS_FILENAME = "system-data.json";

        /// <summary>
        /// This function generates a Nonce which is used to compute the HMAC for Authentication
        /// </summary>
        /// <returns></returns>
        public static UInt32 GenerateNonce()
        {
            try
            {
                // Four bytes from the cryptographic generator are read as one UInt32, so any value
                // from 0 to 4294967295 can result, including 0.
                RandomNumberGenerator rnd = RandomNumberGenerator.Create();
                Byte[] randomNumber = new Byte[4];
                rnd.GetBytes(randomNumber);
                rnd.Dispose();
                return BitConverter.ToUInt32(randomNumber, 0);
            }
            catch (Exception ex)
            {
                Common.Logger.LogInfo("Unhandled Exception encountered during Nonce genereration."+ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// retrieve the App Secure Key from System Settings
        /// </summary>
        /// <returns></returns>
        private static string retrieveAppSecretKey()
        {
            string systemSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), APP_DIR, SYSTEM_SETTINGS_FILENAME);

            // Stays empty when the settings file is absent. A file without a "secret" token yields
            // null instead, and a malformed file makes Parse throw to the caller.
            string appSecretKey = "";
            if (File.Exists(systemSettingsPath))
            {
                using (StreamReader r = new StreamReader(systemSettingsPath))
                {
                    var json = r.ReadToEnd();
                    Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(json);

                    appSecretKey = (string)o.SelectToken("secret");
                }
            }

            return appSecretKey;
        }

        /// <summary>
        /// Calculate the HMAC from nonce, request body and App secure key
        /// </summary>
        /// <param name="httpRequestBody"></param>
        /// <param name="nonce"></param>
        /// <returns></returns>
        public static string CalculateHMAC(string httpRequestBody, UInt32 nonce)
        {
            string appSecretKey = "";

            try
            {
                appSecretKey = retrieveAppSecretKey();

                // Both the empty and the null result from the key lookup end here with null.
                if (string.IsNullOrEmpty(appSecretKey))
                {
                    return null;
                }
                else
                {
                    UTF8Encoding encoding = new UTF8Encoding();

                    Logger.LogInfo("Nonce + Message :" + nonce + httpRequestBody);

                    // The nonce is written as decimal text before the body, so nonce 42 and body
                    // "{}" sign the string "42{}".
                    Byte[] messageBytes = encoding.GetBytes(nonce + httpRequestBody);
                    Byte[] keyBytes = encoding.GetBytes(appSecretKey);

                    HMACSHA256 hmacValue = new HMACSHA256(keyBytes);

                    Byte[] hmac = hmacValue.ComputeHash(messageBytes);
                    hmacValue.Dispose();

                    // The 32-byte hash becomes 64 uppercase hex characters once the dashes are
                    // removed.
                    string HMAC = BitConverter.ToString(hmac).Replace("-", "");
                    Logger.LogInfo("HMAC Calulcated");
                    return HMAC;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in generating the HMAC, failed with exception :" + ex.Message);

                return null;
            }
        }

    }
}
