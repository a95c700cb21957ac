/*
 * Drives Installer1 end to end through InstallWith with a fresh InstallContext, then checks both
 * the saved-state dictionary and the appid.dat JSON in the temp folder. Further tests call static
 * helpers directly: the host-key encryption round trip and its logging on bad input, the Base64
 * helpers for names and personal keys, and reading proxy credentials from RPCSettings.ini in the
 * working folder.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RPCMSI.Tests
{
    // One class, so that the tests, which share files in the temp and working folders, never run in parallel.
    public class JobTests
    {
        /// <summary>
        /// Takes alternating name and value arguments, so ("ID", "1001") sets parameter ID to 1001.
        /// An odd count makes keyValues[i + 1] run past the end of the array and throw. Returns the
        /// stateSaver that Install filled.
        /// </summary>
        private static Hashtable InstallWith(params string[] keyValues)
        {
            Installer1 installer = new Installer1();
            // Install reads from Context, so it must be assigned before Install is called; a new
            // InstallContext holds only the parameters added below.
            installer.Context = new InstallContext();
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                installer.Context.Parameters[keyValues[i]] = keyValues[i + 1];
            }
            Hashtable stateSaver = new Hashtable();
            installer.Install(stateSaver);
            return stateSaver;
        }

        [Fact]
        public void InstallRecordsEveryParameterAndWritesAppIdDat()
        {
            Hashtable stateSaver = InstallWith("ID", "1001", "GROUPNAME", "Sales", "PERSONALKEY", "k1",
                "HIDETRAY", "1", "LOCAL_PROXY_IP", "proxy.local", "LOCAL_PROXY_PASSWORD", "pw1", "SHOW_WHO_IS_ACCESSING", "0");

            // Reflects over the public fields of CustomParameters.Keys. The count pins the list at
            // 23, and the loop checks that every key value is present in the saved state, so
            // adding a key without saving it fails here.
            Assert.Equal(23, typeof(CustomParameters.Keys).GetFields().Length);
            foreach (var field in typeof(CustomParameters.Keys).GetFields())
            {
                Assert.True(stateSaver.Contains(field.GetValue(null)), (string)field.GetValue(null));
            }
            Assert.Equal("1001", stateSaver["ID"]);
            Assert.Equal("proxy.local", stateSaver["LOCAL_PROXY_IP"]);
            Assert.Equal("0", stateSaver["SHOW_WHO_IS_ACCESSING"]);
            // AUTOUPDATE was not passed, yet its key exists; the saved value is null.
            Assert.Null(stateSaver["AUTOUPDATE"]);
            // The stored password is encrypted, so it is compared only after AesHostKeyDecrypt.
            Assert.Equal("pw1", RPCRegitryAPIs.AesHostKeyDecrypt((string)stateSaver["LOCAL_PROXY_PASSWORD"]));

            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), "appid.dat")));
            Assert.Equal("1001", (string)json["DeploymentID"]);
            Assert.Equal("Sales", (string)json["GroupName"]);
            Assert.Equal("k1", (string)json["PersonalKey"]);
            Assert.Equal("1", (string)json["HideTray"]);
            Assert.Equal("proxy.local", (string)json["local_proxy_ip"]);
            Assert.Equal("pw1", (string)json["local_proxy_password"]);
            Assert.Equal("0", (string)json["show_who_is_accessing"]);
        }

        [Fact]
        public void SavedStateGivesBackTheRecordedParameters()
        {
            Hashtable stateSaver = InstallWith("ID", "1001", "GROUPNAME", "Sales", "PERSONALKEY", "k1",
                "HIDETRAY", "1", "AUTOUPDATE", "0", "CONNECT_PERMISSION", "2");

            CustomParameters saved = new CustomParameters(stateSaver);

            Assert.Equal("1001", saved.DeploymentID);
            Assert.Equal("Sales", saved.GroupName);
            Assert.Equal("k1", saved.PersonalKey);
            Assert.Equal("1", saved.HideTray);
            Assert.Equal("0", saved.AutoUpdate);
            Assert.Equal("2", saved.ConnectPermission);
        }

        [Fact]
        public void HostKeyRoundTripsAndBadInputGivesEmpty()
        {
            // The key is longer than one 16-byte AES block, so the round trip covers more than a
            // single block.
            string key = "host-key-longer-than-one-aes-block-0123456789";
            string encrypted = RPCRegitryAPIs.AesHostKeyEncrypt(key);

            Assert.NotEqual(key, encrypted);
            Assert.Equal(key, RPCRegitryAPIs.AesHostKeyDecrypt(encrypted));
            Assert.Equal("", RPCRegitryAPIs.AesHostKeyEncrypt(""));
            // Accented and Cyrillic characters must survive the round trip unchanged.
            Assert.Equal("clé-ключ", RPCRegitryAPIs.AesHostKeyDecrypt(RPCRegitryAPIs.AesHostKeyEncrypt("clé-ключ")));

            string logPath = Path.Combine(Path.GetTempPath(), "MSIInstallerLog.txt");
            // The log is removed first, so the Contains check below sees only what this call
            // wrote; File.Delete does not throw when the file is absent.
            File.Delete(logPath);
            Assert.Equal("", RPCRegitryAPIs.AesHostKeyDecrypt("not base64!"));
            Assert.Contains("AesHostKeyDecrypt", File.ReadAllText(logPath));
        }

        [Fact]
        public void SpecialCharactersGoToBase64AndBack()
        {
            // Text without special characters such as "Office PC" comes back unchanged, while
            // "Büro-PC" is encoded and decodes back to itself. ConvertFromBase64 also returns
            // "SERVER01" unchanged.
            Assert.Equal("Office PC", Utilities.ConvertToBase64("Office PC"));
            string encoded = Utilities.ConvertToBase64("Büro-PC");
            Assert.NotEqual("Büro-PC", encoded);
            Assert.Equal("Büro-PC", Utilities.ConvertFromBase64(encoded));
            Assert.Equal("SERVER01", Utilities.ConvertFromBase64("SERVER01"));

            bool isUnicode = false;
            // isUnicode is an output flag. "key|one" sets it to true, and the next call on
            // "plainKey1" sets it back to false, so the method writes the flag on both paths.
            Utilities.ConvertToBase64ForPK("key|one", ref isUnicode);
            Assert.True(isUnicode);
            Assert.Equal("plainKey1", Utilities.ConvertToBase64ForPK("plainKey1", ref isUnicode));
            Assert.False(isUnicode);
        }

        [Fact]
        public void ProxyCredentialsComeFromRpcSettingsIni()
        {
            // The ini file goes in the working folder, where GetProxyCredentials is expected to
            // look. The finally block deletes it so that no other test sees it.
            string iniPath = Path.Combine(Directory.GetCurrentDirectory(), "RPCSettings.ini");
            try
            {
                // The username in [General] must be ignored, the lowercase section name is
                // accepted, and spaces around = are trimmed, giving alice and s3cret.
                File.WriteAllText(iniPath, "[General]\r\nusername=other\r\n[proxy settings]\r\nProxyType = 1\r\nusername = alice\r\npassword=s3cret\r\n");
                string user = "none", password = "none";
                Utilities.GetProxyCredentials(ref user, ref password);
                Assert.Equal("alice", user);
                Assert.Equal("s3cret", password);

                // With proxytype 0, the test expects both ref arguments to come back untouched as
                // "none".
                File.WriteAllText(iniPath, "[Proxy Settings]\r\nproxytype=0\r\nusername=alice\r\npassword=s3cret\r\n");
                user = "none";
                password = "none";
                Utilities.GetProxyCredentials(ref user, ref password);
                Assert.Equal("none", user);
                Assert.Equal("none", password);
            }
            finally
            {
                File.Delete(iniPath);
            }
        }
    }
}
