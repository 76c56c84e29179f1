// Stand-in for the CAD host's model API: the open model's folder (from the environment variable
// MODEL_PATH), report properties kept per identifier, and the project's base points.
using System;
using System.Collections.Generic;

namespace Tekla.Structures.Model
{
    public class Model
    {
        public ModelInfo GetInfo()
        {
            // Reads the MODEL_PATH environment variable and gives an empty string when it is
            // unset. The Tekla Structures API instead asks the running host for the open model's
            // folder.
            return new ModelInfo { ModelPath = Environment.GetEnvironmentVariable("MODEL_PATH") ?? string.Empty };
        }
    }

    public class ModelInfo
    {
        public string ModelPath { get; set; }
    }

    public abstract class ModelObject
    {
        private static readonly Dictionary<int, Dictionary<string, object>> reportProperties =
            new Dictionary<int, Dictionary<string, object>>();

        public Identifier Identifier { get; set; }

        public bool GetReportProperty(string name, ref string value)
        {
            return PropertyStore.Read(ReportProperties(Identifier), name, ref value);
        }

        public bool GetReportProperty(string name, ref int value)
        {
            return PropertyStore.Read(ReportProperties(Identifier), name, ref value);
        }

        public bool GetReportProperty(string name, ref double value)
        {
            return PropertyStore.Read(ReportProperties(Identifier), name, ref value);
        }

        internal static Dictionary<string, object> ReportProperties(Identifier identifier)
        {
            Dictionary<string, object> properties;
            if (!reportProperties.TryGetValue(identifier.ID, out properties))
                reportProperties[identifier.ID] = properties = new Dictionary<string, object>();
            return properties;
        }
    }

    public class Beam : ModelObject
    {
    }

    public class BasePoint
    {
        public string Name { get; set; }
    }

    public static class ProjectInfo
    {
        /// <summary>
        /// The project's base points, as the example sets them.
        /// </summary>
        public static readonly List<BasePoint> BasePoints = new List<BasePoint>();

        public static List<BasePoint> GetBasePoints()
        {
            return new List<BasePoint>(BasePoints);
        }

        public static BasePoint GetBasePointByName(string name)
        {
            return BasePoints.Find(basePoint => basePoint.Name == name);
        }
    }
}
