/*
 * Locates product folders by walking up from the application's base directory. It also reads the
 * variant and version from version.xml in the configuration folder. Folder lookups throw
 * CTwsException when the search passes the root without a match. The two version.xml readers catch
 * every failure and return a default instead.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace TWS_Constants
{
    public class CPathManager
    {
        /// <summary>
        /// Return the directory of the TWS Configuration Folder
        /// </summary>
        /// <returns>TWS_Config Directory</returns>
        public static string GetConfigPath()
        {
            return searchFolder(null, "tws_config");
        }

        /// <summary>
        /// Any failure, such as a missing folder, file or element, leaves the default TWS. A
        /// non-empty value maps to TWP only when it equals the first case label, ignoring case;
        /// every other value maps to TWS.
        /// </summary>
        public static ETwsVariant GetVariant()
        {
            ETwsVariant result = ETwsVariant.TWS;
            try
            {
                string configPath = GetConfigPath();
                string variant = XDocument.Load(configPath + Path.DirectorySeparatorChar + "version.xml")
                     .Root.Element("variant")
                     .Value;
                if (!string.IsNullOrWhiteSpace(variant))
                {
                    switch (variant.ToLower())
                    {
                        case "aastra":
                            result = ETwsVariant.TWP;
                            break;
                        case "telvirex":
                        default:
                            result = ETwsVariant.TWS;
                            break;
                    }
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Return the version of TWS
        /// </summary>
        public static string GetVersion()
        {
            // This default is returned unchanged when the folder, the file or its global element
            // cannot be read.
            string version = "4.1";
            try
            {
                string configPath = GetConfigPath();
                version = XDocument.Load(configPath + Path.DirectorySeparatorChar + "version.xml")
                     .Root.Element("global")
                     .Value;
            }
            catch
            { }
            return version;
        }

        /// <summary>
        /// Return the directory for datas of TWS products
        /// </summary>
        /// <returns>data Directory</returns>
        public static string GetDataPath()
        {
            return searchFolder(null, "tws_data");
        }

        /// <summary>
        /// Return the base path for TWS
        /// </summary>
        public static string GetBasePath()
        {
            // The base path is the parent of the folder the search finds, not that folder itself.
            DirectoryInfo twsCommonInfo = new DirectoryInfo(searchFolder(null, "TWS_Common"));
            return twsCommonInfo.Parent.FullName;
        }

        /// <summary>
        /// Search a named folder in the directory or in one of its parents
        /// </summary>
        private static string searchFolder(string baseDirectory, string folder)
        {
            // At each level the search tries the folder directly under the directory, then under a
            // TWS_Web subdirectory, and otherwise recurses into the parent. Example: starting in
            // base/bin, with only base/TWS_Web/tws_config present, bin fails both checks and the
            // call on base returns the TWS_Web path.
            if (baseDirectory == null)
            {
                baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }

            string dir = baseDirectory + Path.DirectorySeparatorChar + folder;
            string config = baseDirectory + Path.DirectorySeparatorChar + "TWS_Web" + Path.DirectorySeparatorChar + folder;

            if (Directory.Exists(dir))
            {
                return dir;
            }

            if (Directory.Exists(config))
            {
                return config;
            }
            else
            {
                DirectoryInfo parent = Directory.GetParent(baseDirectory);
                if (parent == null)
                {
                    // Reached once the root directory has been checked without a match.
                    throw new CTwsException("EXCEPTION : CPathManager -> Directory '" + folder + "' not found ");
                }
                return searchFolder(parent.FullName, folder);
            }
        }
    }
}
