using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Facts about the running product: the attributes of the entry assembly, the setup data in
    /// install.xml beside the program, the program's registry key, its help and its trace source.
    /// </summary>
    public sealed class AppHelper
    {
        public static readonly AppHelper Instance = new AppHelper();

        private AppHelper()
        {
            this.Tracer = new TraceSource("SyreFen");
        }

        public TraceSource Tracer { get; private set; }

        public string ProductTitle
        {
            get { return GetEntryAttribute<AssemblyTitleAttribute>().Title; }
        }

        public string ProductCopyright
        {
            get { return GetEntryAttribute<AssemblyCopyrightAttribute>().Copyright; }
        }

        public string ProductTrademark
        {
            get { return GetEntryAttribute<AssemblyTrademarkAttribute>().Trademark; }
        }

        public string SetupVersion
        {
            get { return ReadInstallData("/InstallData/SetupVersion/@Value"); }
        }

        public string SetupUpgradeCode
        {
            get { return ReadInstallData("/InstallData/UpgradeCode/@Value"); }
        }

        /// <summary>
        /// Reads the value from the program's key, or from its subkey, in each hive in the order
        /// given; the first hive that holds the value wins. With no hive, HKCU is read.
        /// </summary>
        public string GetRegistryString(string subKey, string name, string defaultValue, params RegistryKey[] hives)
        {
            object value = this.GetRegistryValue(subKey, name, hives);
            return value != null ? value.ToString() : defaultValue;
        }

        public int GetRegistryInt(string subKey, string name, int defaultValue, params RegistryKey[] hives)
        {
            object value = this.GetRegistryValue(subKey, name, hives);
            return value != null ? Convert.ToInt32(value) : defaultValue;
        }

        /// <summary>
        /// Writes the value to the program's key, or to its subkey, in HKCU.
        /// </summary>
        public void SetRegistryString(string subKey, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.GetKeyPath(subKey)))
            {
                key.SetValue(name, value);
            }
        }

        public void SetRegistryInt(string subKey, string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.GetKeyPath(subKey)))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Opens the program's help, the HTML file named after the entry assembly beside the
        /// program, at the topic.
        /// </summary>
        public void CallHelp(object parent, string topic)
        {
            string helpFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Assembly.GetEntryAssembly().GetName().Name + ".html");
            System.Windows.Forms.Help.ShowHelp(parent as System.Windows.Forms.Control, helpFile, System.Windows.Forms.HelpNavigator.Topic, topic);
        }

        /// <summary>
        /// The version of the assembly with that full name in the global assembly cache, or an
        /// empty string where it is not installed there.
        /// </summary>
        public static object GetGACVersion(string assemblyFullName)
        {
            try
            {
                Assembly assembly = Assembly.ReflectionOnlyLoad(assemblyFullName);
                if (assembly.GlobalAssemblyCache)
                {
                    return assembly.GetName().Version;
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        private static T GetEntryAttribute<T>() where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(T));
        }

        /// <summary>
        /// A missing install.xml or value gives null, as in the dialogs that read the same file.
        /// </summary>
        private static string ReadInstallData(string xpath)
        {
            try
            {
                XmlDocument installFile = new XmlDocument();
                installFile.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml"));
                return installFile.SelectSingleNode(xpath).Value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The program's key is Software\{AssemblyCompany}\{AssemblyTitle} of the entry assembly,
        /// the key MainWindow creates.
        /// </summary>
        private string GetKeyPath(string subKey)
        {
            string programKey = string.Format(@"Software\{0}\{1}", GetEntryAttribute<AssemblyCompanyAttribute>().Company, this.ProductTitle);
            return string.IsNullOrEmpty(subKey) ? programKey : programKey + @"\" + subKey;
        }

        private object GetRegistryValue(string subKey, string name, RegistryKey[] hives)
        {
            foreach (RegistryKey hive in (hives == null || hives.Length == 0) ? new RegistryKey[] { Registry.CurrentUser } : hives)
            {
                using (RegistryKey key = hive.OpenSubKey(this.GetKeyPath(subKey)))
                {
                    object value = key != null ? key.GetValue(name) : null;
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            return null;
        }
    }
}
