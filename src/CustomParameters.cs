/*
 * Gathers the installer's custom parameters into read-only string properties. The first
 * constructor reads every value from the install context's parameter dictionary. The second
 * rebuilds an instance from a saved-state dictionary and restores only the deployment ID, group
 * name, personal key, tray, auto-update and connect-permission values. No value is parsed or
 * validated here: each property returns the raw string, or null when the parameter was absent, and
 * callers interpret it. The static CmdParam is shared by every instance and is never written in
 * this class.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;

namespace RPCMSI
{
    public class CustomParameters
    {
        /// <summary>
        /// Parameter names used as keys on the install command line and in the saved-state
        /// dictionary. The InstallContext constructor repeats these names as string literals
        /// instead of using the constants, so renaming a constant changes only the saved-state
        /// lookups.
        /// </summary>
        public class Keys
        {
            public const string DeploymentID = "ID";
            public const string GroupName = "GROUPNAME";
            public const string PersonalKey = "PERSONALKEY";
            public const string AutoUpdate = "AUTOUPDATE";
            public const string HideTray = "HIDETRAY";
            public const string Connect_Permission = "CONNECT_PERMISSION";
            public const string REMOVE_WALLPAPER = "REMOVE_WALLPAPER";
            public const string DISABLE_AERO_THEME = "DISABLE_AERO_THEME";
            public const string DISABLE_FONT = "DISABLE_FONT";
            public const string DISABLE_SLEEP_MODE = "DISABLE_SLEEP_MODE";
            public const string HARDWARE_ACCELERATION = "HARDWARE_ACCELERATION";
            public const string CONNECT_TO_ACTIVE_SESSION = "CONNECT_TO_ACTIVE_SESSION";
            public const string ALLOW_WINDOWS_LOGIN = "ALLOW_WINDOWS_LOGIN";
            public const string SHOW_ACCESS_VIEWER_NAME = "SHOW_ACCESS_VIEWER_NAME";
            public const string LOCAL_PROXY_IP = "LOCAL_PROXY_IP";
            public const string LOCAL_PROXY_PORT = "LOCAL_PROXY_PORT";
            public const string LOCAL_PROXY_USERNAME = "LOCAL_PROXY_USERNAME";
            public const string LOCAL_PROXY_PASSWORD = "LOCAL_PROXY_PASSWORD";
            public const string LOCK_ON_SESSION_END = "LOCK_ON_SESSION_END";
            public const string ENABLE_DISABLE_PRINTER = "ENABLE_DISABLE_PRINTER";
            public const string UNINSTALL = "UNINSTALL";
            public const string COMPUTERNAME= "COMPUTERNAME";
            public const string SHOW_WHO_IS_ACCESSING = "SHOW_WHO_IS_ACCESSING";
        }

        /// <summary>
        /// Shared by all instances and callers in the process; it starts empty and neither
        /// constructor sets it.
        /// </summary>
        public static string CmdParam = string.Empty;


        /// <summary>
        /// Reads all twenty-three values from InstallContext.Parameters, a StringDictionary. Its
        /// indexer returns null for a missing key and matches keys case-insensitively, so ID=5 and
        /// id=5 on the command line both end up in DeploymentID. An absent parameter leaves its
        /// property null rather than empty.
        /// </summary>
        public CustomParameters(InstallContext installContext)
        {
            _deploymentID = installContext.Parameters["ID"];
            _groupName = installContext.Parameters["GROUPNAME"];
            _personalKey = installContext.Parameters["PERSONALKEY"];
            _hideTray = installContext.Parameters["HIDETRAY"];
            _autoUpdate = installContext.Parameters["AUTOUPDATE"];
            _connectPermission = installContext.Parameters["CONNECT_PERMISSION"];
            _remove_wallpaper = installContext.Parameters["REMOVE_WALLPAPER"];
            _disable_aero_theme = installContext.Parameters["DISABLE_AERO_THEME"];
            _disable_font = installContext.Parameters["DISABLE_FONT"];
            _disable_sleep_mode = installContext.Parameters["DISABLE_SLEEP_MODE"];
            _hardware_acceleration = installContext.Parameters["HARDWARE_ACCELERATION"];
            _connect_to_active_session = installContext.Parameters["CONNECT_TO_ACTIVE_SESSION"];
            _allow_windows_login = installContext.Parameters["ALLOW_WINDOWS_LOGIN"];
            _show_accessviewer_name = installContext.Parameters["SHOW_ACCESS_VIEWER_NAME"];
            _local_proxy_ip = installContext.Parameters["LOCAL_PROXY_IP"];
            _local_proxy_port = installContext.Parameters["LOCAL_PROXY_PORT"];
            _local_proxy_username = installContext.Parameters["LOCAL_PROXY_USERNAME"];
            _local_proxy_password = installContext.Parameters["LOCAL_PROXY_PASSWORD"];
            _lock_on_session_end = installContext.Parameters["LOCK_ON_SESSION_END"];
            _enable_disable_printer = installContext.Parameters["ENABLE_DISABLE_PRINTER"];
            _uninstall = installContext.Parameters["UNINSTALL"];
            _computername = installContext.Parameters["COMPUTERNAME"];
            _show_who_is_accessing = installContext.Parameters["SHOW_WHO_IS_ACCESSING"];

        }
        /// <summary>
        /// Rebuilds the values recorded in an earlier install phase. Only six keys are looked up,
        /// so every property after ConnectPermission stays null on an instance built this way. Each
        /// value is cast to string, which throws if the dictionary holds a non-string object under
        /// that key.
        /// </summary>
        public CustomParameters(System.Collections.IDictionary savedState)
        {
            // These lookups use the Keys constants and the dictionary's own key comparison, unlike
            // the literal, case-insensitive lookups of the other constructor.
            if (savedState.Contains(Keys.DeploymentID))
            {
                _deploymentID = (string)savedState[Keys.DeploymentID];
            }

            if (savedState.Contains(Keys.GroupName))
            {
                _groupName = (string)savedState[Keys.GroupName];
            }
            if (savedState.Contains(Keys.PersonalKey))
            {
                _personalKey = (string)savedState[Keys.PersonalKey];
            }
            if (savedState.Contains(Keys.HideTray))
            {
                _hideTray = (string)savedState[Keys.HideTray];
            }
            if (savedState.Contains(Keys.AutoUpdate))
            {
                _autoUpdate = (string)savedState[Keys.AutoUpdate];
            }
            if (savedState.Contains(Keys.Connect_Permission))
            {
                _connectPermission = (string)savedState[Keys.Connect_Permission];
            }

        }

        /// <summary>
        /// Backing fields for the properties below; none has a setter, so values are fixed once a
        /// constructor returns.
        /// </summary>
        private string _deploymentID;
        private string _groupName;
        private string _personalKey;
        private string _hideTray;
        private string _autoUpdate;
        private string _connectPermission;
        private string _remove_wallpaper;
        private string _disable_aero_theme;
        private string _disable_font;
        private string _disable_sleep_mode;
        private string _hardware_acceleration;
        private string _connect_to_active_session;
        private string _allow_windows_login;
        private string _show_accessviewer_name;
        private string _local_proxy_ip;
        private string _local_proxy_port;
        private string _local_proxy_username;
        private string _local_proxy_password;
        private string _lock_on_session_end;
        private string _enable_disable_printer;
        private string _uninstall;
        private string _computername;
        private string _show_who_is_accessing;
        public string DeploymentID
        {
            get
            {
                return _deploymentID;
            }
        }

        public string GroupName
        {
            get
            {
                return _groupName;
            }
        }

        public string PersonalKey
        {
            get
            {
                return _personalKey;
            }
        }

        public string HideTray
        {
            get
            {
                return _hideTray;
            }
        }

        public string AutoUpdate
        {
            get
            {
                return _autoUpdate;
            }
        }
        /// <summary>
        /// Last of the six values that survive a round trip through the saved-state constructor.
        /// </summary>
        public string ConnectPermission
        {
            get
            {
                return _connectPermission;
            }
        }
        public string Remove_wallpaper
        {
            get
            {
                return _remove_wallpaper;
            }
        }
        public string Disable_aero_theme
        {
            get
            {
                return _disable_aero_theme;
            }
        }
        public string Disable_font
        {
            get
            {
                return _disable_font;
            }
        }
        public string Disable_sleep_mode
        {
            get
            {
                return _disable_sleep_mode;
            }
        }
        public string Hardware_acceleration
        {
            get
            {
                return _hardware_acceleration;
            }
        }
        public string Connect_to_active_session
        {
            get
            {
                return _connect_to_active_session;
            }
        }
        public string Allow_windows_login
        {
            get
            {
                return _allow_windows_login;
            }
        }
        public string Show_accessviewer_name
        {
            get
            {
                return _show_accessviewer_name;
            }
        }
        /// <summary>
        /// These proxy values come only from the install parameters, separately from what
        /// Utilities.GetProxyCredentials reads from the INI file.
        /// </summary>
        public string Local_proxy_ip
        {
            get
            {
                return _local_proxy_ip;
            }
        }
        /// <summary>
        /// Returned as the text given on the command line; no numeric conversion or range check
        /// happens here.
        /// </summary>
        public string Local_proxy_port
        {
            get
            {
                return _local_proxy_port;
            }
        }
        public string Local_proxy_username
        {
            get
            {
                return _local_proxy_username;
            }
        }
        /// <summary>
        /// Returned exactly as received, with no encoding or encryption applied in this class.
        /// </summary>
        public string Local_proxy_password
        {
            get
            {
                return _local_proxy_password;
            }
        }
        public string Lock_on_session_end
        {
            get
            {
                return _lock_on_session_end;
            }
        }
        public string Enable_disable_printer
        {
            get
            {
                return _enable_disable_printer;
            }
        }
        /// <summary>
        /// Like every property filled only from the install context, this is null on an instance
        /// restored from saved state.
        /// </summary>
        public string Uninstall
        {
            get
            {
                return _uninstall;
            }
        }
        public string Computername
        {
            get
            {
                return _computername;
            }
        }

        /// <summary>
        /// Set only by the install-context constructor, from SHOW_WHO_IS_ACCESSING.
        /// </summary>
        public string ShowWhoIsAccessing
        {
            get
            {
                return _show_who_is_accessing;
            }
        }
    }
}
