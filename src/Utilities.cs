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
        public static void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            string ptype = ini.Read("proxytype", "Proxy Settings");
            // Credentials are read only for proxy types "1" and "2"; otherwise the ref arguments
            // keep the caller's values.
            if (ptype == "1" || ptype == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }

        public static string ConvertToBase64(string HostDes)
        {

            // Returns the input unchanged when it holds only ASCII letters, digits, '_', space,
            // apostrophe or hyphen, e.g. "Host-1"; "Host.1" becomes UTF-8 Base64. Also updates the
            // static IsUnicodeSpecialString.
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
        /// 'é' decomposes to 'e' plus U+0301, a nonspacing mark, so it counts; a plain 'e' stays
        /// one character and does not.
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
        public static bool IsSpecialCharacterForPK(string PK, ref bool IsUnicodeSpecialString)
        {
            bool isSpecialChar = false;
            bool IsSpecialString = false;
            Regex r = new Regex("^[a-zA-Z0-9-/!/@/#/$/%/^/&/*\"/(/)/{/}/;/'\\/:/'/<\\[\\]/,/>/?/ /./=/+/`/~/_//-s]+$");

            if (!r.IsMatch(PK))
            {
                isSpecialChar = true;
            }
            Char[] specialChar = PK.ToCharArray();


            // isSpecialChar does not change inside the loop. The result is therefore true exactly
            // when the regex fails, a character is an OtherLetter or a letter with diacritics, or
            // the input holds '|'. An empty string never enters the loop and returns false.
            foreach (char c in specialChar)
            {
                if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || isSpecialChar || IsLetterWithDiacritics(c) || PK.Contains("|"))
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
        public static bool IsSpecialCharacter(string hostDes)
        {
            bool isSpecialChar = false;
            bool IsSpecialString = false;
            Regex r = new Regex("^[a-zA-Z0-9_ '-]+$");

            if (!r.IsMatch(hostDes))
            {
                isSpecialChar = true;
            }
            Char[] specialChar = hostDes.ToCharArray();


            foreach (char c in specialChar)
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
            string encodedString = string.Empty;
            try
            {
                if (IsBase64Encoded(machineName))
                {
                    string encodeToDecode = machineName;

                    encodeToDecode =  machineName.Trim().Replace(" ", "+");
                        

                    if (encodeToDecode.Length % 4 > 0)
                        encodeToDecode = encodeToDecode.PadRight(encodeToDecode.Length + 4 - encodeToDecode.Length % 4, '=');

                    byte[] bytes = Convert.FromBase64String(encodeToDecode);

                    encodedString = Encoding.UTF8.GetString(bytes);
                    // Falls back to URL-decoding the original input when the Base64 bytes do not
                    // read as clean UTF-8 text. For example, "Test" fits the Base64 pattern but
                    // decodes to 0x4D 0xEB 0x2D, which is invalid UTF-8 and yields U+FFFD, so
                    // "Test" comes back through UrlDecode.
                    if (encodedString == string.Empty || encodedString.Contains("\uEBB5") || encodedString.Contains("\uFFFD") || encodedString.Any(char.IsControl))
                    {
                        encodedString = System.Web.HttpUtility.UrlDecode(machineName);
                    }

                }
                else
                {
                    encodedString = machineName; 
                }

            }
            catch (Exception ex)
            {
                MSIInstallerLog.WriteLogFile("Error while converting from base64 to special character in CheckForBase64Encoding(). Error : " + ex?.Message);
            }
            return encodedString;
        }
        /// <summary>
        /// True when the trimmed text has a length divisible by 4 and, ignoring spaces, uses only
        /// the Base64 alphabet with at most three trailing '='. Null is caught and gives false, so
        /// ConvertFromBase64 returns null unchanged.
        /// </summary>
        static private bool IsBase64Encoded(string machineName)
        {
            try
            {
                string tempString = machineName.Trim();
                string checkString = tempString.Replace(" ", string.Empty);

                return (tempString.Length % 4 == 0) && Regex.IsMatch(checkString, @"^[a-zA-Z0-9\+/]*={0,3}$");
            }
            catch
            { return false; }
        }
    }
}
