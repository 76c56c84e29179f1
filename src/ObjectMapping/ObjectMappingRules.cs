using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Dwg.ObjectMapping
{
    /// <summary>
    /// How an attribute of the exported lines is set: kept as drawn, or left to the DWG defaults.
    /// </summary>
    public enum AttributeStyle
    {
        KeepUntouched = 0,
        DefaultImporting = 1
    }

    /// <summary>
    /// None leaves each matched object's lines as they are; Block puts each matched object's lines
    /// into one block.
    /// </summary>
    public enum GroupingStyle
    {
        None,
        Block
    }

    /// <summary>
    /// Which objects a rule matches: a drawing object type, with an optional object group filter.
    /// </summary>
    [DataContract]
    public class Filter
    {
        public Filter(string objectType, GroupingStyle groupingStyle, string filterName)
        {
            ObjectType = objectType;
            GroupingStyle = groupingStyle;
            FilterName = filterName;
        }

        [DataMember]
        public string ObjectType { get; private set; }

        [DataMember]
        public GroupingStyle GroupingStyle { get; private set; }

        [DataMember]
        public string FilterName { get; private set; }
    }

    /// <summary>
    /// What a rule does with the objects it matches.
    /// </summary>
    [DataContract]
    public class Setting
    {
        public Setting(bool includeInExport, AttributeStyle color, AttributeStyle lineStyle, AttributeStyle lineWeight, bool paperSpace, string layerName)
        {
            IncludeInExport = includeInExport;
            Color = color;
            LineStyle = lineStyle;
            LineWeight = lineWeight;
            PaperSpace = paperSpace;
            LayerName = layerName;
        }

        [DataMember]
        public bool IncludeInExport { get; private set; }

        [DataMember]
        public AttributeStyle Color { get; private set; }

        [DataMember]
        public AttributeStyle LineStyle { get; private set; }

        [DataMember]
        public AttributeStyle LineWeight { get; private set; }

        [DataMember]
        public bool PaperSpace { get; private set; }

        [DataMember]
        public string LayerName { get; private set; }
    }

    [DataContract]
    public class MappingRule
    {
        public MappingRule(Filter filter, Setting setting)
        {
            Filter = filter;
            Setting = setting;
        }

        [DataMember]
        public Filter Filter { get; private set; }

        [DataMember]
        public Setting Setting { get; private set; }
    }

    /// <summary>
    /// The ordered export rules and the layer template, kept as XML text.
    /// </summary>
    [DataContract]
    public class ObjectMappingRules
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(ObjectMappingRules));

        public ObjectMappingRules()
        {
            MappingRules = new List<MappingRule>();
        }

        [DataMember]
        public List<MappingRule> MappingRules { get; private set; }

        [DataMember]
        public string LayerTemplate { get; set; }

        public static ObjectMappingRules Deserialize(string text)
        {
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                return (ObjectMappingRules)Serializer.ReadObject(reader);
            }
        }

        public string Serialize()
        {
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text))
                {
                    Serializer.WriteObject(writer, this);
                }

                return text.ToString();
            }
        }
    }
}
