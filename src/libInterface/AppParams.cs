/*
 * Stores plugin settings in an XML file under the user's application data folder. Each value is a
 * string keyed by plugin and name, and the settings are cached in a static list. The first call
 * that needs data loads the file into myParams. Setters change the cached list and rewrite the
 * whole file, and getters search the cache. A null cache means no file yet or a file that failed
 * to load, so every later call tries to read it again. The type tags "String", "Int" and "bool"
 * decide whether the typed getters convert a value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;

namespace libInterface
{
    /// <summary>
    /// One setting: its value text, a type tag checked by the typed getters, and a Persistent flag
    /// read from the file.
    /// </summary>
    class AppParam
    {
        public string Plugin { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public bool Persistent { get; set; }
        public AppParam(string sPlugin, string sName, string sValue, string sType, bool bPersistent)
        {
            Plugin = sPlugin;
            Name = sName;
            Value = sValue;
            Type = sType;
            Persistent = bPersistent;
        }
    }
    public static class AppParams
    {
        /// <summary>
        /// Built once, at first use of AppParams, from UserAppDataPath and
        /// VersionInformation.Separator.
        /// </summary>
        static string ParamsFile = System.Windows.Forms.Application.UserAppDataPath + VersionInformation.Separator + "app_params.xml";
        /// <summary>
        /// Stays null until a read succeeds or a first setting is created with no file on disk.
        /// </summary>
        static List<AppParam> myParams = null;

        /// <summary>
        /// Reading looks these names up as columns of the Parameter table and writing uses them as
        /// attribute names, so a change here must keep both sides matching.
        /// </summary>
        static string colPlugin = "plugin";
        static string colName = "Name";
        static string colValue = "value";
        static string colType = "type";
        static string colPersistent = "persistent";

        private static void readParams()
        {
            // Once loaded, the cache is never read from disk again, so later outside edits to the
            // file are not seen.
            if (myParams == null)
            {
                try
                {
                    // With no file the cache stays null, which setParam treats as permission to
                    // start a new list.
                    if (System.IO.File.Exists(ParamsFile))
                    {
                        myParams = new List<AppParam>();
                        DataSet ds = new DataSet();
                        // DataSet.ReadXml turns each Parameter element into a row of the Parameter
                        // table, with its attributes as columns.
                        ds.ReadXml(ParamsFile);
                        // Only rows from the Parameter table are read; other tables in the file
                        // are ignored. A file without parameters gives an empty list.
                        if (ds.Tables["Parameter"] != null)
                        foreach (DataRow myRow in ds.Tables["Parameter"].Rows)
                        {
                            // A table without the plugin, Name or value column drops every row
                            // read so far and leaves the cache unloaded.
                            if (!myRow.Table.Columns.Contains(colPlugin) || !myRow.Table.Columns.Contains(colName) || !myRow.Table.Columns.Contains(colValue))
                            {
                                myParams = null;
                                return;
                            }
                            // Rows without a type column or value get the "String" tag, which no
                            // typed getter accepts.
                            string sType = "String";
                            if (myRow.Table.Columns.Contains(colType) && myRow[colType] != DBNull.Value)
                            {
                                sType = (System.String)myRow[colType];
                            }
                            // Persistent defaults to true, and a present value gives true only for
                            // "true" in any letter case.
                            bool bPersistent = true;
                            if (myRow.Table.Columns.Contains(colPersistent) && myRow[colPersistent] != DBNull.Value)
                            {
                                bPersistent = ((System.String)myRow[colPersistent]).ToLower().Equals("true");
                            }

                            // A missing plugin, name or value in a row is DBNull, and the string
                            // cast throws; the catch below then clears the cache.
                            AppParam myParam = new AppParam((System.String)myRow[colPlugin], (System.String)myRow[colName], (System.String)myRow[colValue], sType, bPersistent);
                            myParams.Add(myParam);
                        }
                    }
                }
                catch
                {
                    myParams = null;
                }
            }
        }

        /// <summary>
        /// Serializes the whole cached list as attribute-only Parameter elements under a
        /// CardManagerParameters root with version "0.1", replacing the file's contents.
        /// </summary>
        private static bool writeToFile()
        {
            try
            {

                XmlDocument xmlDoc = new XmlDocument();
                XmlNode root = xmlDoc.CreateElement("CardManagerParameters");

                XmlAttribute attribute = xmlDoc.CreateAttribute("version");
                attribute.InnerText = "0.1";
                root.Attributes.Append(attribute);
                foreach (AppParam myParam in myParams)
                {
                    XmlNode parameter = xmlDoc.CreateElement("Parameter");
                    attribute = xmlDoc.CreateAttribute(colPlugin);
                    attribute.InnerText = myParam.Plugin;
                    parameter.Attributes.Append(attribute);
                    attribute = xmlDoc.CreateAttribute(colName);
                    attribute.InnerText = myParam.Name;
                    parameter.Attributes.Append(attribute);
                    attribute = xmlDoc.CreateAttribute(colType);
                    attribute.InnerText = myParam.Type;
                    parameter.Attributes.Append(attribute);

                    attribute = xmlDoc.CreateAttribute(colValue);
                    attribute.InnerText = myParam.Value;
                    parameter.Attributes.Append(attribute);

                    root.AppendChild(parameter);
                }

                // XmlTextWriter with a null encoding writes UTF-8.
                using (XmlTextWriter myTextWriter = new XmlTextWriter(ParamsFile, null))
                    root.WriteTo(myTextWriter);
                return true;
            }
            catch (Exception)
            {
            }
            // On any failure the cached list keeps the change, so getters return a value that the
            // file does not hold.
            return false;
        }

        /// <summary>
        /// Matches by exact, case-sensitive plugin and name. An existing entry gets the new value
        /// and type but keeps its Persistent flag. Every path that changes the list rewrites the
        /// file.
        /// </summary>
        private static bool setParam(string Plugin, string Name, string Value, string type, bool bPersistent)
        {
            bool bFound = false;
            readParams();
            if (myParams != null)
            {
                foreach (AppParam myParam in myParams)
                {
                    if (myParam.Plugin.Equals(Plugin) && myParam.Name.Equals(Name))
                    {
                        myParam.Value = Value;
                        myParam.Type = type;
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    AppParam myParam = new AppParam(Plugin, Name, Value, type, bPersistent);
                    myParams.Add(myParam);
                }
            }
            else
            {
                // A file that is there but could not be read is not overwritten.
                if (System.IO.File.Exists(ParamsFile))
                    return false;
                // With no file on disk the list starts with just this one setting.
                myParams = new List<AppParam>();
                AppParam myParam = new AppParam(Plugin, Name, Value, type, bPersistent);
                myParams.Add(myParam);
            }
            return writeToFile();
        }

        /// <summary>
        /// Returns true when nothing is loaded or no entry matches, since there is then nothing to
        /// remove.
        /// </summary>
        public static bool deleteParam(string Plugin, string Name)
        {
            readParams();
            if (myParams == null)
            {
                return true;
            }
            foreach (AppParam myParam in myParams)
            {
                if (myParam.Plugin.Equals(Plugin) && myParam.Name.Equals(Name))
                {
                    // Only the first match is removed, and returning at once avoids continuing the
                    // foreach over a list that has just changed, which would throw.
                    myParams.Remove(myParam);
                    return writeToFile();
                }
            }
            return true;
        }

        public static bool setString(string Plugin, string Name, string Value)
        {
            return setParam(Plugin, Name, Value, "String", true);
        }

        /// <summary>
        /// Stores decimal text, e.g. 42 becomes "42" tagged "Int".
        /// </summary>
        public static bool setInt(string Plugin, string Name, int Value)
        {
            return setParam(Plugin, Name, Value.ToString(), "Int", true);
        }

        public static bool setBool(string Plugin, string Name, bool Value)
        {
            // bool.ToString gives "True" or "False", which Convert.ToBoolean in getParamAsBool
            // reads back.
            return setParam(Plugin, Name, Value.ToString(), "bool", true);
        }

        static private AppParam getAppParam(string Plugin, string Name)
        {
            readParams();
            if (myParams != null)
            {
                foreach (AppParam myParam in myParams)
                {
                    if (myParam.Plugin.Equals(Plugin) && myParam.Name.Equals(Name))
                    {
                        return myParam;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A missing setting also gives an empty string, so hasParam is needed to tell it from a
        /// stored empty value.
        /// </summary>
        static public String getParam(string Plugin, string Name)
        {
            AppParam myParam = getAppParam(Plugin, Name);
            if (myParam != null)
            {
                return myParam.Value;
            }

            return "";
        }
        /// <summary>
        /// Gives -1 when the setting is missing or not tagged "Int", e.g. "7" saved by setString,
        /// so a stored -1 looks the same; non-numeric text under an "Int" tag throws.
        /// </summary>
        static public int getParamAsInt(string Plugin, string Name)
        {
            AppParam myParam = getAppParam(Plugin, Name);
            if (myParam != null && myParam.Type == "Int")
            {
                return Convert.ToInt32(myParam.Value);
            }
            return -1;
        }

        /// <summary>
        /// Gives false when the setting is missing or its tag is not exactly "bool", so a stored
        /// false looks the same.
        /// </summary>
        static public bool getParamAsBool(string Plugin, string Name)
        {
            AppParam myParam = getAppParam(Plugin, Name);
            if (myParam != null && myParam.Type == "bool")
            {
                return Convert.ToBoolean(myParam.Value);
            }
            return false;
        }

        /// <summary>
        /// True for a setting of any type tag, including ones the typed getters refuse.
        /// </summary>
        static public bool hasParam(string Plugin, string Name)
        {
            if (getAppParam(Plugin, Name) == null)
            {
                return false;
            }

            return true;
        }
    }
}
