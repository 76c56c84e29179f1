/*
 * Holds the DWG export options and lists, loads and saves them as XML files with the ".dwgsetting"
 * extension. The search folders come from the model's attributes folder followed by several
 * advanced path options, each of which may contain several ';'-separated paths. Load reads only
 * the first matching file in that order. Save always writes to the model attributes folder, so a
 * saved file takes precedence on the next Load. The static helpers for the model path and advanced
 * options are also used by PropertyHandler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Xml;
using Tekla.Structures.Model;
using Tekla.Structures;
using Dwg.ObjectMapping;



namespace Dwg.UI.Settings
{
    public class Settings
    {
        public string FileExtension;
        public string FilePrefix;
        public string FileSuffix;
        public string FileVersion;
        public string SnapshotScale = "1.0";
        public bool OpenFolderWhenDone;
        public bool UpdateExisting;
        public bool SnapshotToModelSpace;
        public bool EmbedImages;
        public bool WithoutBlocks;
        public string CoordinateStringToUse;
        public ObjectMappingRules Rules;
        private readonly string dwgSettingExtension = ".dwgsetting";
        

        /// <summary>
        /// Returns names without the extension in first-seen order, with duplicates across folders
        /// dropped. Folders that do not exist are skipped.
        /// </summary>
        public IList<string> SettingFiles()
        {
            IList<string> settingFiles = new List<string>();
            var dataDirectories = DataFolders();
            foreach (var dataDirectory in dataDirectories)
            {
                if (!Directory.Exists(dataDirectory))
                    continue;

                var directory = new DirectoryInfo(dataDirectory);
                var fileInfos = directory.GetFiles("*" + dwgSettingExtension);
                foreach (var file in fileInfos)
                {
                    var name = Path.GetFileNameWithoutExtension(file.Name);
                    if (!settingFiles.Contains(name))
                        settingFiles.Add(name);
                }
            }
            return settingFiles;
        }

        public static bool EnableLineworkOption()
        {
            // Starts false and is returned as the option call leaves it.
            bool enableLineworkExport = false;
            TeklaStructuresSettings.GetAdvancedOption("XS_DWG_EXPORT_UPDATE_TS_LINEWORK_OPTION", ref enableLineworkExport);
            return enableLineworkExport;
        }

        public static string ModelPath()
        {
            // Opens a new Model connection on each call.
            var model = new Tekla.Structures.Model.Model();
            return model.GetInfo().ModelPath;
        }

        public static string GetAdvancedPathOption(string name)
        {
            string path = string.Empty;
            TeklaStructuresSettings.GetAdvancedOption(name, ref path);
            return path;
        }

        string ModelAttributesPath()
        {
            var model = new Tekla.Structures.Model.Model();
            return Path.Combine(model.GetInfo().ModelPath, "attributes");
        }

        // Lists the following data directories
        //   CurrentModel\attributes
        //   XS_PROJECT
        //   XS_FIRM
        //   XS_DRIVER
        //   XS_SYSTEM
        //   XS_USER_SETTINGS_DIRECTORY
        public IList<string> DataFolders()
        {
            var advancedStrings = new[]
                { 
                    ModelAttributesPath (),
                    GetAdvancedPathOption("XS_PROJECT"),
                    GetAdvancedPathOption("XS_FIRM"),
                    GetAdvancedPathOption("XS_DRIVER"),
                    GetAdvancedPathOption("XS_SYSTEM"),
                    GetAdvancedPathOption("XS_USER_SETTINGS_DIRECTORY")
                };

            var result = new List<string>();
            foreach (var s in advancedStrings)
            {
                // Empty segments are dropped, so "C:\a;;C:\b" contributes two folders.
                result.AddRange(s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return result;
        }

        /// <summary>
        /// Attributes missing from the file reset the boolean options to false, but leave
        /// SnapshotScale and Rules unchanged.
        /// </summary>
        public void Load(string fileName)
        {
            var dataDirectories = DataFolders();
            foreach (var directory in dataDirectories)
            {
                var filePath = Path.Combine(directory, fileName + dwgSettingExtension);

                var fileInfo = new FileInfo(filePath);
                if (!fileInfo.Exists)
                    continue;

                using (var reader = new XmlTextReader(filePath))
                {
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    // DTDs are ignored, and no external resources are resolved while reading.
                    reader.XmlResolver = null;
                    // Throws if the root element is not DwgExportOptions. The loop then visits the
                    // child elements in any order and skips names it does not handle.
                    reader.ReadStartElement("DwgExportOptions");

                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;

                        if (reader.Name == "FileAttributes")
                        {
                            FileExtension = reader.GetAttribute("FileExtension");
                            FilePrefix = reader.GetAttribute("FilePrefix");
                            FileSuffix = reader.GetAttribute("FileSuffix");
                            FileVersion = reader.GetAttribute("FileVersion");
                        }
                        else if (reader.Name == "Preferences")
                        {
                            EmbedImages = reader.GetAttribute("EmbedImages") == "true";
                            WithoutBlocks = reader.GetAttribute("WithoutBlocks") == "true";
                            OpenFolderWhenDone = reader.GetAttribute("OpenFolder") == "true";

                            SnapshotToModelSpace = reader.GetAttribute("SnapshotToModelSpace") == "true";

                            var snapshotScale = reader.GetAttribute("SnapshotScale");
                            if (snapshotScale != null)
                                SnapshotScale = snapshotScale;

                            // UpdateExisting is true only when the advanced option is enabled and
                            // the file says "true". A later Save with the option off therefore
                            // writes "false".
                            UpdateExisting = EnableLineworkOption() &&
                                             reader.GetAttribute("UpdateExisting") == "true";
                            var coordinateString = reader.GetAttribute("CoordinatesToUse");
                            // A missing or empty value falls back to "Local".
                            if ((coordinateString != null) && (coordinateString.Length > 0))
                            {
                                CoordinateStringToUse = coordinateString;
                            }
                            else
                            {
                                CoordinateStringToUse = "Local";
                            }
                        }
                        else if (reader.Name == "LayerRules")
                        {
                            // ReadString returns the element's text, which is the string written
                            // by Save through Rules.Serialize.
                            Rules = ObjectMappingRules.Deserialize(reader.ReadString());
                        }
                    }

                    // Stops after the first existing file, so later folders never override earlier
                    // ones.
                    break;
                }
            }
        }

        public void Save(string fileName)
        {
            // Writes only to the model attributes folder and replaces any file with the same name
            // there.
            var directory = ModelAttributesPath();
            var filePath = Path.Combine(directory, fileName + dwgSettingExtension);


            using(var writer = new XmlTextWriter( filePath,System.Text.Encoding.UTF8 ))
            {
                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();
                writer.WriteStartElement("DwgExportOptions");
                // Load does not read this version attribute.
                writer.WriteAttributeString("Version", "1.1");

                writer.WriteStartElement("FileAttributes");
                writer.WriteAttributeString("FileExtension", FileExtension);
                writer.WriteAttributeString("FilePrefix", FilePrefix);
                writer.WriteAttributeString("FileSuffix", FileSuffix);
                writer.WriteAttributeString("FileVersion", FileVersion);
                writer.WriteEndElement();

                writer.WriteStartElement("Preferences");
                // The attribute name "OpenFolder" must match the key that Load reads.
                writer.WriteAttributeString("OpenFolder", OpenFolderWhenDone ? "true" : "false");
                writer.WriteAttributeString("UpdateExisting", UpdateExisting ? "true" : "false");
                writer.WriteAttributeString("EmbedImages", EmbedImages ? "true" : "false");
                writer.WriteAttributeString("WithoutBlocks", WithoutBlocks ? "true" : "false");
                writer.WriteAttributeString("SnapshotToModelSpace", SnapshotToModelSpace ? "true" : "false");
                writer.WriteAttributeString("SnapshotScale", SnapshotScale);
                writer.WriteAttributeString("CoordinatesToUse", CoordinateStringToUse);
                writer.WriteEndElement();

                //Store object properties information
                writer.WriteStartElement("LayerRules");
                // Rules must be set before saving, because Serialize is called on it. The text is
                // written as escaped element content.
                writer.WriteString(Rules.Serialize());
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
