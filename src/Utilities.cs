/*
 * Helpers for the installer that read proxy credentials from an INI file and decide whether a host
 * description or personal key must be sent as Base64 of its UTF-8 bytes. They also turn such
 * Base64 machine names back into text. The ini reader is created once, when the class is first
 * used. Both character checks overwrite the static IsUnicodeSpecialString flag, so it reflects
 * only the latest check.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Web;

namespace RPCMSI
{
    internal static class Utilities
    {
        static IniFile ini = new IniFile("RPCSettings.ini", string.Empty);
        public static bool IsUnicodeSpecialString = false;
        /// <summary>
        /// The ref arguments are overwritten only when proxytype is 1 or 2; for any other value
        /// they keep what the caller passed in.
        /// </summary>
        public static void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            string ptype = ini.Read("proxytype", "Proxy Settings");
            if (ptype == "1" || ptype == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }

        /// <summary>
        /// Leaves plain names unchanged and Base64-encodes anything else: Host 1 stays as is, while
        /// Hôte is encoded. The result carries no marker, so ConvertFromBase64 has to infer the
        /// encoding.
        /// </summary>
        public static string ConvertToBase64(string HostDes)
        {

            if (IsSpecialCharacter(HostDes))
            {
                
                return Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(HostDes));
            }
            else
            {
                return HostDes;
            }


        }
        /// <summary>
        /// Example: é decomposes to e plus U+0301, a nonspacing mark, so it counts; e stays one
        /// character and does not.
        /// </summary>
        private static bool IsLetterWithDiacritics(char c)
        {
            // Normalize the character to FormD to decompose it into base character + diacritics
            var normalizedString = c.ToString().Normalize(NormalizationForm.FormD);

            // The diacritics will be represented by characters from the "Nonspacing Mark" category
            return normalizedString.Length > 1 && char.IsLetter(normalizedString[0]) &&
                   normalizedString.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
        }
        public static string ConvertToBase64ForPK(string HostKey,ref bool IsUnicodeString)
        {

            if (IsSpecialCharacterForPK(HostKey,ref IsUnicodeSpecialString))
            {
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(HostKey);
                IsUnicodeString = IsUnicodeSpecialString;
                return Convert.ToBase64String(bytes);
            }
            else
            {
                IsUnicodeString = false;
                return HostKey;
            }


        }
        /// <summary>
        /// Marks the key special when it has a character outside the regex set, an OtherLetter
        /// character such as CJK text, a letter with diacritics, or a pipe. The regex and pipe
        /// checks do not depend on the current character, so they decide on the first pass. An
        /// empty key never enters the loop, so it returns false and leaves the flag untouched.
        /// </summary>
        public static bool IsSpecialCharacterForPK(string PK, ref bool IsUnicodeSpecialString)
        {
            bool isSpecialChar = false;
            bool IsSpecialString = false;
            Regex r = new Regex("^[a-zA-Z0-9-/!/@/#/$/%/^/&/*\"/(/)/{/}/;/'\\/:/'/<\\[\\]/,/>/?/ /./=/+/`/~/_//-s]+$");

            if (!r.IsMatch(PK))
            {
                isSpecialChar = true;
            }
            foreach (char c in PK)
            {
                if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || isSpecialChar || IsLetterWithDiacritics(c) || PK.Contains("|"))
                {
                    IsSpecialString = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                // Reset on each plain character; break stops the loop before a true result can be
                // overwritten.
                IsSpecialString = false;
                IsUnicodeSpecialString = false;
            }

            return IsSpecialString;
        }
        public static bool IsSpecialCharacter(string hostDes)
        {
            bool isSpecialChar = false;
            bool IsSpecialString = false;
            // Narrower than the personal-key set: only letters, digits, underscore, space,
            // apostrophe and hyphen pass, so Host.1 is encoded because of the dot.
            Regex r = new Regex("^[a-zA-Z0-9_ '-]+$");

            if (!r.IsMatch(hostDes))
            {
                isSpecialChar = true;
            }
            foreach (char c in hostDes)
            {
                if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || isSpecialChar || IsLetterWithDiacritics(c))
                {
                    IsSpecialString = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                IsSpecialString = false;
                IsUnicodeSpecialString = false;
            }

            return IsSpecialString;
        }


        public static string ConvertFromBase64(string machineName)
        {
            string decodedString = string.Empty;
            try
            {
                if (IsBase64Encoded(machineName))
                {
                    // Any space is read as a plus sign before decoding.
                    string encodeToDecode = machineName.Trim().Replace(" ", "+");

                    if (encodeToDecode.Length % 4 > 0)
                        encodeToDecode = encodeToDecode.PadRight(encodeToDecode.Length + 4 - encodeToDecode.Length % 4, '=');

                    byte[] bytes = Convert.FromBase64String(encodeToDecode);

                    decodedString = Encoding.UTF8.GetString(bytes);
                    // Text that only looks like Base64 is rejected by its decoded form. Test
                    // passes IsBase64Encoded but decodes to bytes 4D EB 2D, invalid UTF-8 that
                    // yields U+FFFD, so the original is URL-decoded instead.
                    if (decodedString == string.Empty || decodedString.Contains("\uEBB5") || decodedString.Contains("\uFFFD") || decodedString.Any(char.IsControl))
                    {
                        decodedString = System.Web.HttpUtility.UrlDecode(machineName);
                    }

                }
                else
                {
                    decodedString = machineName; 
                }

            }
            catch (Exception ex)
            {
                // On an exception the result stays empty. A null name never reaches here:
                // IsBase64Encoded returns false and the null is returned unchanged.
                MSIInstallerLog.WriteLogFile("Error while converting from base64 to special character in ConvertFromBase64(). Error : " + ex?.Message);
            }
            return decodedString;
        }
        static private bool IsBase64Encoded(string machineName)
        {
            try
            {
                string tempString = machineName.Trim();
                string checkString = tempString.Replace(" ", string.Empty);

                // The length test counts inner spaces in the trimmed string, while the alphabet
                // test ignores them and allows at most three trailing = signs.
                return (tempString.Length % 4 == 0) && Regex.IsMatch(checkString, @"^[a-zA-Z0-9\+/]*={0,3}$");
            }
            catch
            { return false; }
        }
    }
}
