/*
 * Reads and writes single text values in an XML settings file found in a "config" folder under the
 * application's base directory. Each getter or setter reloads the whole file from disk and selects
 * one node by absolute XPath. Setters then save the whole document back, so nothing is cached and
 * each call sees the latest saved file. Failures while loading, finding a node or saving are
 * swallowed: flag getters return false, text getters return an empty string and setters return
 * false.
 */
using System;
using System.IO;
using System.Xml;

namespace SafePrinter.Common
{
    /// <summary>
    /// Parameter Settings
    /// </summary>
    public class SPSettings
    {
        /// <summary>
        /// Load Parameter Settings
        /// </summary>
        private static void LoadSettings(out XmlDocument xmlDoc)
        {
            // The path is resolved again on every call, so it always follows the current AppDomain
            // base directory.
            string confFile = DefaultConfPath();

            xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(confFile);
        }

        /// <summary>
        /// Save Parameter Settings
        /// </summary>
        private static void SaveSettings(XmlDocument xmlDoc)
        {
            string confFile = DefaultConfPath();

            xmlDoc.Save(confFile);
        }

        /// <summary>
        /// Set Text Value for Xml Node
        /// </summary>
        private static bool SetNodeInnerText(string node, string value)
        {
            try
            {
                XmlDocument xmlDoc = null;
                LoadSettings(out xmlDoc);
                // SelectSingleNode yields null for a missing node, so the next line throws and the
                // catch turns that into a false result.
                XmlNode xmlNode = xmlDoc.SelectSingleNode(node);
                xmlNode.InnerText = value;
                // The entire document is rewritten, not just the one node, so any other edits made
                // to the file since it was loaded here are overwritten.
                SaveSettings(xmlDoc);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The flag is on only when the node text equals the expected value exactly (ordinal,
        /// case-sensitive): "1" passes, while " 1" or "true" do not. A missing file or node also
        /// gives false.
        /// </summary>
        private static bool SettingEnabled(string node, string expect)
        {
            bool enabled = false;
            try
            {
                XmlDocument xmlDoc = null;
                LoadSettings(out xmlDoc);
                XmlNode xmlNode = xmlDoc.SelectSingleNode(node);
 
                if (xmlNode.InnerText.Equals(expect))
                {
                    enabled = true;
                }
            }
            catch (Exception)
            {
            }
            
            return enabled;
        }

        private static bool EnableSetting(string node, string value)
        {
            return SetNodeInnerText(node, value);
        }

        /// <summary>
        /// On any failure this returns an empty string, which callers cannot tell apart from a node
        /// that is present but empty.
        /// </summary>
        private static string getNodeText(string node)
        {
            string text = string.Empty;
            try
            {
                XmlDocument xmlDoc = null;
                LoadSettings(out xmlDoc);
                XmlNode xmlNode = xmlDoc.SelectSingleNode(node);

                text = xmlNode.InnerText;
            }
            catch (Exception)
            {
            }
           
            return text;
        }

        /// <summary>
        /// Enable SafePrinter System Logging
        /// </summary>
        public static bool EnableSystemLogging()
        {
            return SettingEnabled("/configuration/Local/EnableSystemLogging", "1");
        }

        /// <summary>
        /// SafePrinter System Logging
        /// </summary>
        public static bool SystemLogging()
        {
            return SettingEnabled("/configuration/Local/SystemLogging", "1");
        }

        /// <summary>
        /// Enable Check Network
        /// </summary>
        public static bool EnableCheckNetwork()
        {
            return SettingEnabled("/configuration/Local/EnableCheckNetwork", "1");
        }

        /// <summary>
        /// Check Network
        /// </summary>
        public static bool CheckNetwork()
        {
            return SettingEnabled("/configuration/Local/CheckNetwork", "1");
        }

        /// <summary>
        /// Set Check Network
        /// </summary>
        public static bool CheckNetwork(bool enabled)
        {
            // Writing "1" or "0" matches the "1" test in CheckNetwork(), so a value set here reads
            // back the same.
            return EnableSetting("/configuration/Local/CheckNetwork", enabled ? "1" : "0");
        }

        /// <summary>
        /// Server IP
        /// </summary>
        public static string ServerIP()
        {
            return getNodeText("/configuration/Local/ServerIP");
        }

        /// <summary>
        /// Upgrade URL
        /// </summary>
        public static string UpgradeURL()
        {
            return getNodeText("/configuration/Local/UpgradeURL");
        }

        /// <summary>
        /// LogControl URL
        /// </summary>
        public static string LogControlURL()
        {
            return getNodeText("/configuration/Local/LogControlURL");
        }

        /// <summary>
        /// Data Folder Path
        /// </summary>
        public static string DataFolderPath()
        {
            return getNodeText("/configuration/Local/DataFolderPath");
        }

        /// <summary>
        /// Set Data Folder Path
        /// </summary>
        public static bool DataFolderPath(string path)
        {
            return SetNodeInnerText("/configuration/Local/DataFolderPath", path);
        }

        public static string DefaultConfFolder()
        {
            // For example, a base directory of C:\App\ gives C:\App\config.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"config");
        }

        public static string DefaultConfPath()
        {
            return Path.Combine(DefaultConfFolder(), @"conf.xml");
        }

        public static string PrinterConfPath(string printerName)
        {
            // For example, data folder D:\Data and printer P1 give D:\Data\P1\conf.xml. If the
            // data folder reads as empty, Path.Combine skips it and the result is the relative
            // path P1\conf.xml. A rooted printerName replaces the earlier parts.
            return Path.Combine(DataFolderPath(), printerName, @"conf.xml");
        }
    }
}
