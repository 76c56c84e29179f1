/*
 * Loads property type definitions from the files named by the first contentattributes.lst found
 * along a fixed list of search folders, and uses them to turn model and drawing property values
 * into strings. The object is a lazily created singleton, and its constructor does all the file
 * reading once. Each lookup takes the declared type for the property name, calls the matching
 * string, int or double getter, and formats the result. Declared types are "Character", "Integer",
 * "Float" or a date format string; date values are read as seconds counted from 1970-01-01.
 * Drawing report properties are read through a Beam that carries the drawing's non-public
 * Identifier.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using Tekla.Structures.Model;
using System.IO;
using Microsoft.Win32;
using System.Globalization;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using ModelObject = Tekla.Structures.Model.ModelObject;

namespace Dwg.UI.Settings
{
    public class PropertyHandler
    {
        #region singleton
        /// <summary>
        /// Set on the first Instance access and reused afterwards, so the constructor's file reads
        /// happen only once per process.
        /// </summary>
        private static PropertyHandler instance = null;

        /// <summary>
        /// Only the first contentattributes.lst in SearchPaths order is used. Each of its INCLUDE
        /// entries is then resolved separately against the same paths, and the first existing copy
        /// is parsed.
        /// </summary>
        private PropertyHandler()
        {
            // If no list file is found, this stays empty, both maps stay empty, and every lookup
            // falls back to "Character".
            List<string> includeFiles = new List<string>();

            foreach (var path in SearchPaths())
            {
                var file = Path.Combine(path, "contentattributes.lst");

                if (File.Exists(file))
                {
                    includeFiles = this.ParseContentAttributes(file);
                    break;
                }
            }

            foreach (var includeFile in includeFiles)
            {
                foreach (var path in SearchPaths())
                {
                    var file = Path.Combine(path, includeFile);

                    if (File.Exists(file))
                    {
                        // Both maps are shared across all included files, and types are assigned
                        // by key, so a name defined in several files keeps the type from the last
                        // file parsed.
                        ParsePropertyFile(file, userDataTypeMap, userBindingsMap);
                        break;
                    }
                }
            }
        }

        public static PropertyHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PropertyHandler();
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// obj.GetReportProperty is passed three times, and overload resolution binds each delegate
        /// to the string, int or double overload that matches its signature.
        /// </summary>
        public string GetReportProperty(ModelObject obj, string propertyName)
        {
            return GetProperty(obj, propertyName, this.userDataTypeMap, obj.GetReportProperty, obj.GetReportProperty,
                               obj.GetReportProperty);
        }

        public string GetUserProperty(Drawing drawing, string propertyName)
        {
            string type;
            // The type is looked up with the full property name here, without the prefix and
            // "#digit" stripping that GetProperty applies.
            if (!this.userDataTypeMap.TryGetValue(propertyName, out type))
                type = "Character";

            string value = string.Empty;

            switch (type)
            {
                case "Character":
                    string stringValue = string.Empty;
                    if (drawing.GetUserProperty(propertyName, ref stringValue))
                        value = stringValue;
                    break;

                case "Integer":
                    {
                        var integerValue = 0;
                        if (drawing.GetUserProperty(propertyName, ref integerValue))
                        {
                            value = integerValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        }

                        // A failed numeric read gives "0", while failed Character or date reads
                        // give an empty string.
                        value = "0";
                    }
                    break;

                case "Float":
                    {
                        var floatValue = 0.0;
                        if (drawing.GetUserProperty(propertyName, ref floatValue))
                        {
                            value = floatValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        }

                        value = "0";
                    }
                    break;

                default:
                    var seconds = 0;
                    if (drawing.GetUserProperty(propertyName, ref seconds))
                    {
                        // In .NET format strings "mm" means minutes and "MM" means month, so
                        // "dd.mm.yyyy" becomes "dd.MM.yyyy"; any intended minutes field is
                        // converted too.
                        type = type.Replace("mm", "MM");

                        DateTime date = new DateTime(1970, 1, 1);
                        // For example, 86400 seconds gives 1970-01-02, which "dd.MM.yyyy" formats
                        // as "02.01.1970". No time zone is applied.
                        date = date.AddSeconds(Convert.ToDouble(seconds));

                        value = date.ToString(type);
                    }
                    break;
            }

            return value;
        }

        public static int GetIntReportProperty(Drawing drawing, string propertyName)
        {
            var modelObject = GetDrawingModelObject(drawing);
            // Starts at -1. The call's boolean result is ignored, so the caller gets whatever
            // value the variable holds after the call.
            var value = -1;
            modelObject.GetReportProperty(propertyName, ref value);

            return value;
        }

        public static ModelObject GetDrawingModelObject(Drawing drawing)
        {
            // Reads the drawing's non-public "Identifier" instance property by reflection. If that
            // property cannot be found, GetProperty returns null and this line throws.
            var identifier = (Identifier)drawing.GetType().GetProperty("Identifier", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(drawing, null);

            // The Beam is only a carrier for the drawing's identifier, so model-object report
            // calls can be made for the drawing. It is never inserted or modified.
            var modelObject = new Beam() {Identifier = identifier};

            return modelObject;
        }

        public string GetReportProperty(Drawing drawing, string propertyName)
        {
            var value = string.Empty;

            try
            {
                // REVISION.NUMBER is read as an int directly and bypasses the type map, so -1 from
                // GetIntReportProperty becomes "-1".
                if (propertyName == "REVISION.NUMBER")
                {
                    var revision = GetIntReportProperty(drawing, "REVISION.NUMBER");
                    return revision.ToString();
                }

                var modelObject = GetDrawingModelObject(drawing);
                value = this.GetReportProperty(modelObject, propertyName);
            }
            catch (Exception)
            {

            }

            return value;
        }

        /// <summary>
        /// These delegates match the ref-based getter signatures, so GetProperty can take getters
        /// from any source.
        /// </summary>
        private delegate bool GetStringFunc(string propertyName, ref string value);

        private delegate bool GetIntFunc(string propertyName, ref int value);

        private delegate bool GetDoubleFunc(string propertyName, ref double value);

        private static string GetProperty(ModelObject obj, string propertyName, Dictionary<string, string> dataTypeMap,
                                          GetStringFunc getStringFunc, GetIntFunc getIntFunc,
                                          GetDoubleFunc getDoubleFunc)
        {
            // Greedy ".*\." captures the text after the last dot, so "ASSEMBLY.NAME" gives the
            // type key "NAME".
            var expM = new Regex(@"^(?:.*\.)?(.*)$");
            // Strips one trailing "#" and a single digit, so "PROFILE#2" becomes "PROFILE". A name
            // such as "A#12" does not match, which leaves pField empty.
            var expF = new Regex(@"^([^#]*)(?:\#[0-9])?$");
            var pName = expM.Match(propertyName).Groups[1].Value;
            var pField = expF.Match(propertyName).Groups[1].Value;
            string type;
            // The type key keeps any "#digit" suffix, while the value is requested with the dotted
            // prefix kept; "ASSEMBLY.NAME" looks up "NAME" but reads "ASSEMBLY.NAME".
            if (!dataTypeMap.TryGetValue(pName, out type))
                type = "Character";

            string value = string.Empty;

            switch (type)
            {
                case "Character":
                    string stringValue = string.Empty;
                    if (getStringFunc(pField, ref stringValue))
                        value = stringValue;
                    break;

                case "Integer":
                    {
                        var integerValue = 0;
                        if (getIntFunc(pField, ref integerValue))
                        {
                            value = integerValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        }

                        value = "0";
                    }
                    break;

                case "Float":
                    {
                        var floatValue = 0.0;
                        if (getDoubleFunc(pField, ref floatValue))
                        {
                            value = floatValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        }

                        value = "0";
                    }
                    break;

                default:
                    var seconds = 0;
                    // Dates are stored as integers, so the int getter is used. The date handling
                    // is the same as in GetUserProperty.
                    if (getIntFunc(pField, ref seconds))
                    {
                        type = type.Replace("mm", "MM");

                        DateTime date = new DateTime(1970, 1, 1);
                        date = date.AddSeconds(Convert.ToDouble(seconds));

                        value = date.ToString(type);
                    }
                    break;
            }

            return value;
        }

        #region private

        /// <summary>
        /// Maps a property name to "Character", "Integer", "Float" or a date format string.
        /// </summary>
        readonly Dictionary<string, string> userDataTypeMap = new Dictionary<string, string>();
        /// <summary>
        /// Maps a binding name to every value given for it, in file order.
        /// </summary>
        readonly Dictionary<string, List<string>> userBindingsMap = new Dictionary<string, List<string>>();

        private string[] SearchPaths()
        {
            // Array order sets precedence, and the settings are queried again on each call. An
            // unset option gives an empty entry, and Path.Combine with an empty path returns just
            // the file name, which resolves against the working directory.
            return new[]
                {
                    Settings.ModelPath(),
                    Settings.GetAdvancedPathOption("XS_PROJECT"),
                    Settings.GetAdvancedPathOption("XS_FIRM"),
                    Settings.GetAdvancedPathOption("XS_TPLED_INI"),
                    Settings.GetAdvancedPathOption("XS_TEMPLATE_DIRECTORY"),
                    Settings.GetAdvancedPathOption("XS_TPLED_DIRECTORY"),
                    Path.Combine(Settings.GetAdvancedPathOption("XSBIN"), @".\TplEd\settings"),
                    Path.Combine(Settings.GetAdvancedPathOption("XSBIN"), @".\TplEd\")
                };
        }

        /// <summary>
        /// Keeps lines that start exactly with "[INCLUDE " (case-sensitive, no leading whitespace).
        /// The prefix is removed, then the last character, so "[INCLUDE user.inp]" gives
        /// "user.inp".
        /// </summary>
        private List<string> ParseContentAttributes(string path)
        {
            var list = new List<string>();
            const string pattern = "[INCLUDE ";

            using (var reader = new StreamReader(path))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (line == null) break;
                    if (line.StartsWith(pattern))
                    {
                        line = line.Remove(0, pattern.Length);
                        line = line.Remove(line.Length - 1);
                        list.Add(line);
                    }
                }
            }

            return list;
        }

        private static void ParsePropertyFile(string path, Dictionary<string, string> dataTypeMap,
                                              Dictionary<string, List<string>> bindingsMap)
        {
            // omit empty/comment lines
            var patternComment = new Regex(@"^\s*//.*$");
            // Blank and "//" lines are skipped before any definition or binding matching.
            var patternEmpty = new Regex(@"^\s*$");

            // property definition
            var patternDefinition = new Regex(@"^\s*([^ =\t]+)\s+([^ =\t]+).*$");
            // Tried first because the two-token pattern also matches these lines and would drop
            // tokens 7 and 8. For example, "D INTEGER a b c d Date dd.mm.yyyy" stores type
            // "dd.mm.yyyy" for "D".
            var patternDateDefinition = new Regex(@"^\s*([^ =\t]+)\s+([^ =\t]+)\s+([^ =\t]+)\s+([^ =\t]+)\s+([^ =\t]+)\s+([^ =\t]+)\s+([^ =\t]+)\s+([^ =\t]+).*$");

            // property binding
            var patternBinding = new Regex(@"^\s*([^ =\t]+)\s*=\s*([^ ]+).*$");

            using (var reader = new StreamReader(path))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                        return;

                    if (patternComment.IsMatch(line))
                        continue;

                    if (patternEmpty.IsMatch(line))
                        continue;

                    // first check for date
                    var match = patternDateDefinition.Match(line);

                    if (!match.Success )
                    {
                        // Any line whose first two tokens are not separated by "=" counts as a
                        // definition. If the second token is not exactly CHARACTER, INTEGER or
                        // FLOAT, the line is ignored and never reaches the binding branch.
                        match = patternDefinition.Match(line);
                    }

                    if (match.Success && match.Groups.Count >= 2)
                    {
                        var name = match.Groups[1].Value;

                        switch (match.Groups[2].Value)
                        {
                            case "CHARACTER":
                                dataTypeMap[name] = "Character";
                                break;

                            case "INTEGER":
                                // Only the date pattern has more than seven groups; the short
                                // pattern has three.
                                if ((match.Groups.Count > 7) && (match.Groups[7].Value == "Date"))
                                {
                                    dataTypeMap[name] = match.Groups[8].Value;
                                    break;
                                }

                                dataTypeMap[name] = "Integer";
                                break;

                            case "FLOAT":
                                dataTypeMap[name] = "Float";
                                break;
                        }
                    }
                    else
                    {
                        // A line reaches here only if the definition patterns fail, as with "NAME
                        // = value" or "NAME=value", because "=" cannot be part of the second
                        // token.
                        match = patternBinding.Match(line);

                        if (match.Success && match.Groups.Count >= 2)
                        {
                            var name = match.Groups[1].Value;
                            var value = match.Groups[2].Value;

                            // Repeated bindings for the same name accumulate rather than replace
                            // each other.
                            if (!bindingsMap.ContainsKey(name))
                                bindingsMap[name] = new List<string>();

                            bindingsMap[name].Add(value);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
