/*
 * Install reads the setup parameters from the install context into a CustomParameters object,
 * copies all twenty-three of them into the saved-state dictionary, writes them again as JSON to
 * appid.dat in the temp folder, and only then hands control to the base installer. The installer
 * framework later passes the saved state back to Uninstall, and the tests rebuild a
 * CustomParameters from it. HostSetupDetails gives the JSON file its shape. Each setting therefore
 * lives in three places that must be kept in step: the key list, the save method and
 * HostSetupDetails.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;

namespace RPCMSI
{
    /// <summary>
    /// RunInstaller(true) makes installer tools that load this assembly create and run this class;
    /// without it the Install override is not called.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Designer container, created in InitializeComponent and disposed in Dispose; nothing is
        /// ever added to it here.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public Installer1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order of steps matters: the parameters are recorded and appid.dat is written before
        /// base.Install runs, so both exist before any base work. A failure while writing the file
        /// is logged inside WriteHostSetupDetails and does not stop the install.
        /// </summary>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // CustomParameters reads from this.Context, so Context must be set before Install is
            // called; the tests assign a new InstallContext first.
            CustomParameters customParameters = new CustomParameters(this.Context);

            SaveCustomParametersInStateSaverDictionary(stateSaver, customParameters);

            WriteHostSetupDetails(customParameters);

            // Base installation runs last, once the custom values are already in stateSaver and on
            // disk.
            base.Install(stateSaver);

        }

        /// <summary>
        /// Add these parameters to the saved installation state.
        /// </summary>
        /// <param name="stateSaver"></param>
        private void SaveCustomParametersInStateSaverDictionary(IDictionary stateSaver, CustomParameters customParameters)
        {
            // Every setting follows the same pattern. Hashtable.Add throws on a key that is
            // already present, so an existing entry is overwritten through the indexer instead. A
            // parameter missing from the context is still recorded: the tests expect the
            // AUTOUPDATE key to be present with a null value when it was not passed.
            if (stateSaver.Contains(CustomParameters.Keys.DeploymentID))
            {
                // The tests expect this value under the key "ID", the same name they pass as the
                // context parameter.
                stateSaver[CustomParameters.Keys.DeploymentID] = customParameters.DeploymentID;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.DeploymentID, customParameters.DeploymentID);
            }

            if (stateSaver.Contains(CustomParameters.Keys.GroupName))
            {
                stateSaver[CustomParameters.Keys.GroupName] = customParameters.GroupName;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.GroupName, customParameters.GroupName);
            }

            if (stateSaver.Contains(CustomParameters.Keys.PersonalKey))
            {
                stateSaver[CustomParameters.Keys.PersonalKey] = customParameters.PersonalKey;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.PersonalKey, customParameters.PersonalKey);
            }
            if (stateSaver.Contains(CustomParameters.Keys.HideTray))
            {
                stateSaver[CustomParameters.Keys.HideTray] = customParameters.HideTray;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.HideTray, customParameters.HideTray);
            }
            if (stateSaver.Contains(CustomParameters.Keys.AutoUpdate))
            {
                stateSaver[CustomParameters.Keys.AutoUpdate] = customParameters.AutoUpdate;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.AutoUpdate, customParameters.AutoUpdate);
            }
            // Key field names and CustomParameters property names are spelled differently across
            // these blocks, for example Connect_Permission against ConnectPermission. Each pair
            // must be matched by hand when a setting is added.
            if (stateSaver.Contains(CustomParameters.Keys.Connect_Permission))
            {
                stateSaver[CustomParameters.Keys.Connect_Permission] = customParameters.ConnectPermission;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.Connect_Permission, customParameters.ConnectPermission);
            }

            if (stateSaver.Contains(CustomParameters.Keys.REMOVE_WALLPAPER))
            {
                stateSaver[CustomParameters.Keys.REMOVE_WALLPAPER] = customParameters.Remove_wallpaper;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.REMOVE_WALLPAPER, customParameters.Remove_wallpaper);
            }

            if (stateSaver.Contains(CustomParameters.Keys.DISABLE_AERO_THEME))
            {
                stateSaver[CustomParameters.Keys.DISABLE_AERO_THEME] = customParameters.Disable_aero_theme;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.DISABLE_AERO_THEME, customParameters.Disable_aero_theme);
            }

            if (stateSaver.Contains(CustomParameters.Keys.DISABLE_FONT))
            {
                stateSaver[CustomParameters.Keys.DISABLE_FONT] = customParameters.Disable_font;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.DISABLE_FONT, customParameters.Disable_font);
            }

            if (stateSaver.Contains(CustomParameters.Keys.DISABLE_SLEEP_MODE))
            {
                stateSaver[CustomParameters.Keys.DISABLE_SLEEP_MODE] = customParameters.Disable_sleep_mode;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.DISABLE_SLEEP_MODE, customParameters.Disable_sleep_mode);
            }

            if (stateSaver.Contains(CustomParameters.Keys.HARDWARE_ACCELERATION))
            {
                stateSaver[CustomParameters.Keys.HARDWARE_ACCELERATION] = customParameters.Hardware_acceleration;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.HARDWARE_ACCELERATION, customParameters.Hardware_acceleration);
            }

            if (stateSaver.Contains(CustomParameters.Keys.CONNECT_TO_ACTIVE_SESSION))
            {
                stateSaver[CustomParameters.Keys.CONNECT_TO_ACTIVE_SESSION] = customParameters.Connect_to_active_session;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.CONNECT_TO_ACTIVE_SESSION, customParameters.Connect_to_active_session);
            }

            if (stateSaver.Contains(CustomParameters.Keys.ALLOW_WINDOWS_LOGIN))
            {
                stateSaver[CustomParameters.Keys.ALLOW_WINDOWS_LOGIN] = customParameters.Allow_windows_login;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.ALLOW_WINDOWS_LOGIN, customParameters.Allow_windows_login);
            }
            if (stateSaver.Contains(CustomParameters.Keys.SHOW_ACCESS_VIEWER_NAME))
            {
                stateSaver[CustomParameters.Keys.SHOW_ACCESS_VIEWER_NAME] = customParameters.Show_accessviewer_name;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.SHOW_ACCESS_VIEWER_NAME, customParameters.Show_accessviewer_name);
            }
            if (stateSaver.Contains(CustomParameters.Keys.LOCAL_PROXY_IP))
            {
                stateSaver[CustomParameters.Keys.LOCAL_PROXY_IP] = customParameters.Local_proxy_ip;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.LOCAL_PROXY_IP, customParameters.Local_proxy_ip);
            }
            if (stateSaver.Contains(CustomParameters.Keys.LOCAL_PROXY_PORT))
            {
                stateSaver[CustomParameters.Keys.LOCAL_PROXY_PORT] = customParameters.Local_proxy_port;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.LOCAL_PROXY_PORT, customParameters.Local_proxy_port);
            }
            if (stateSaver.Contains(CustomParameters.Keys.LOCAL_PROXY_USERNAME))
            {
                stateSaver[CustomParameters.Keys.LOCAL_PROXY_USERNAME] = customParameters.Local_proxy_username;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.LOCAL_PROXY_USERNAME, customParameters.Local_proxy_username);
            }
            // Only the proxy password is passed through AesHostKeyEncrypt before it is stored; the
            // tests recover "pw1" from it with AesHostKeyDecrypt.
            if (stateSaver.Contains(CustomParameters.Keys.LOCAL_PROXY_PASSWORD))
            {
                stateSaver[CustomParameters.Keys.LOCAL_PROXY_PASSWORD] = RPCRegitryAPIs.AesHostKeyEncrypt(customParameters.Local_proxy_password);
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.LOCAL_PROXY_PASSWORD, RPCRegitryAPIs.AesHostKeyEncrypt(customParameters.Local_proxy_password));
            }
            if (stateSaver.Contains(CustomParameters.Keys.LOCK_ON_SESSION_END))
            {
                stateSaver[CustomParameters.Keys.LOCK_ON_SESSION_END] = customParameters.Lock_on_session_end;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.LOCK_ON_SESSION_END, customParameters.Lock_on_session_end);
            }
            if (stateSaver.Contains(CustomParameters.Keys.ENABLE_DISABLE_PRINTER))
            {
                stateSaver[CustomParameters.Keys.ENABLE_DISABLE_PRINTER] = customParameters.Enable_disable_printer;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.ENABLE_DISABLE_PRINTER, customParameters.Enable_disable_printer);
            }
            // UNINSTALL is recorded like any other setting and is also the first value that
            // WriteHostSetupDetails logs.
            if (stateSaver.Contains(CustomParameters.Keys.UNINSTALL))
            {
                stateSaver[CustomParameters.Keys.UNINSTALL] = customParameters.Uninstall;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.UNINSTALL, customParameters.Uninstall);
            }

            if (stateSaver.Contains(CustomParameters.Keys.COMPUTERNAME))
            {
                stateSaver[CustomParameters.Keys.COMPUTERNAME] = customParameters.Computername;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.COMPUTERNAME, customParameters.Computername);
            }

            // This is the twenty-third entry. The test counts the fields of CustomParameters.Keys
            // and checks that each one is present here, so a new key also needs a block in this
            // method.
            if (stateSaver.Contains(CustomParameters.Keys.SHOW_WHO_IS_ACCESSING))
            {
                stateSaver[CustomParameters.Keys.SHOW_WHO_IS_ACCESSING] = customParameters.ShowWhoIsAccessing;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.SHOW_WHO_IS_ACCESSING, customParameters.ShowWhoIsAccessing);
            }
        }
        /// <summary>
        /// Only the base behaviour runs here; savedState is the dictionary that
        /// SaveCustomParametersInStateSaverDictionary filled during Install.
        /// </summary>
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Writes the values of the custom properties of this installer to appid.dat in the temp folder.
        /// </summary>
        /// <param name="customParameters"></param>
        private void WriteHostSetupDetails(CustomParameters customParameters)
        {
            // The Uninstall value is logged before anything else, so it appears in the log even
            // when writing the file fails.
            MSIInstallerLog.WriteLogFile("Uninstall [" + customParameters.Uninstall + "]");
            try
            {
                // GetTempPath returns a path that ends in a separator, so plain concatenation
                // gives a valid file path; the test reads the same file through Path.Combine.
                string currentSessionIDDatPath = Path.GetTempPath() + @"appid.dat";
                // A failed delete is swallowed. WriteAllText below overwrites an existing file
                // anyway, so the result depends only on that later write.
                try
                {
                    if (File.Exists(currentSessionIDDatPath))
                        File.Delete(currentSessionIDDatPath);
                }
                catch (Exception) { }

                // Values are copied across unchanged, and settings that were not passed come
                // through as null; the test reads back exactly the strings it supplied.
                var hostSetupDetails = new HostSetupDetails()
                {
                    DeploymentID = customParameters.DeploymentID,
                    GroupName = customParameters.GroupName,
                    PersonalKey = customParameters.PersonalKey,
                    HideTray = customParameters.HideTray,
                    AutoUpdate = customParameters.AutoUpdate,
                    ConnectPermission = customParameters.ConnectPermission,
                    remove_wallpaper= customParameters.Remove_wallpaper,
                    disable_aero_theme= customParameters.Disable_aero_theme,
                    disable_font= customParameters.Disable_font,
                    disable_sleep_mode= customParameters.Disable_sleep_mode,
                    harware_acceleration= customParameters.Hardware_acceleration,
                    connect_to_actvie_session= customParameters.Connect_to_active_session,
                    allow_windows_login= customParameters.Allow_windows_login,
                    show_accessviewer_name= customParameters.Show_accessviewer_name,
                    local_proxy_ip= customParameters.Local_proxy_ip,
                    local_proxy_port= customParameters.Local_proxy_port,
                    local_proxy_username= customParameters.Local_proxy_username,
                    local_proxy_password= customParameters.Local_proxy_password,
                    lock_on_session_end= customParameters.Lock_on_session_end,
                    enable_disable_printer= customParameters.Enable_disable_printer,
                    uninstall= customParameters.Uninstall,
                    computername= customParameters.Computername,
                    show_who_is_accessing= customParameters.ShowWhoIsAccessing
                };

                // Newtonsoft uses the property names of HostSetupDetails as the JSON keys, so
                // renaming a property changes the file format. Null properties are written as JSON
                // null by default.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(hostSetupDetails);
                File.WriteAllText(currentSessionIDDatPath, json);

            }
            catch (Exception ex){
                // Any exception from building, serializing or writing ends up here and is only
                // logged, so Install continues to base.Install without the file.
                MSIInstallerLog.WriteLogFile("Exception @ WriteHostSetupDetails [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// To demonstrate that these values come through the context object, dump
        /// the values to a string.
        /// </summary>
        private void DumpContext()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.Append("Contents of Context.Parameters:\r\n");
            foreach (string key in Context.Parameters.Keys)
            {
                text.AppendFormat("\tKey: {0} = {1}\r\n", key, Context.Parameters[key]);
            }
        }
        /// <summary>
        /// Disposes components only when called with disposing true, not from a finalizer, and
        /// always lets the base class release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Called from the constructor, so components is set before Dispose can run.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }

    /// <summary>
    /// Serialization shape of appid.dat. Every property is a string, so flags and numbers travel as
    /// text such as "1" or "0", and each property name as it stands becomes a key in the file.
    /// </summary>
    public class HostSetupDetails
    {
        public string DeploymentID { get; set; }
        public string GroupName { get; set; }
        public string PersonalKey { get; set; }
        public string HideTray { get; set; }
        public string AutoUpdate { get; set; }
        public string ConnectPermission { get; set; }

        public string remove_wallpaper { get; set; }
        public string disable_aero_theme { get; set; }
        public string disable_font { get; set; }
        public string disable_sleep_mode { get; set; }
        public string harware_acceleration { get; set; }
        public string connect_to_actvie_session { get; set; }
        public string allow_windows_login { get; set; }
        public string show_accessviewer_name { get; set; }
        public string local_proxy_ip { get; set; }
        public string local_proxy_port { get; set; }
        public string local_proxy_username { get; set; }
        public string local_proxy_password { get; set; }
        public string lock_on_session_end { get; set; }
        public string enable_disable_printer { get; set; }
        public string uninstall { get; set; }
        public string computername { get; set; }
        public string show_who_is_accessing { get; set; }
    }

}
