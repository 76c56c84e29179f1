// Stand-in for the CAD host's API: its advanced-option reader and object identifiers. An advanced
// option is read from the environment variable of the same name.
using System;
using System.Collections.Generic;

namespace Tekla.Structures
{
    public static class TeklaStructuresSettings
    {
        /// <summary>
        /// An unset option leaves the value as it is and returns false.
        /// </summary>
        public static bool GetAdvancedOption(string name, ref string value)
        {
            var text = Environment.GetEnvironmentVariable(name);
            if (text == null)
                return false;
            value = text;
            return true;
        }

        public static bool GetAdvancedOption(string name, ref bool value)
        {
            var text = string.Empty;
            bool parsed;
            if (!GetAdvancedOption(name, ref text) || !bool.TryParse(text, out parsed))
                return false;
            value = parsed;
            return true;
        }
    }

    public class Identifier
    {
        public Identifier(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    /// <summary>
    /// The stand-in's property values, read by type: a value of another type is not read.
    /// </summary>
    internal static class PropertyStore
    {
        internal static bool Read<T>(Dictionary<string, object> properties, string name, ref T value)
        {
            object stored;
            if (!properties.TryGetValue(name, out stored) || !(stored is T))
                return false;
            value = (T)stored;
            return true;
        }
    }
}
