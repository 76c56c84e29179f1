using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Drawing;

namespace Dwg.ObjectMapping
{
    /// <summary>
    /// A drawing object type, by full name, and the types that derive directly from it.
    /// </summary>
    public class TSObject
    {
        public TSObject(string name)
        {
            Name = name;
            Children = new List<TSObject>();
        }

        public string Name { get; private set; }

        public List<TSObject> Children { get; private set; }
    }

    /// <summary>
    /// The drawing object types that export rules can match.
    /// </summary>
    public static class ObjectHierarchy
    {
        public static TSObject MainLevel { get; private set; }

        /// <summary>
        /// Builds MainLevel once, from the public classes of the drawing API that derive from
        /// DrawingObject.
        /// </summary>
        public static void Initialize()
        {
            if (MainLevel == null)
                MainLevel = Build(typeof(DrawingObject));
        }

        /// <summary>
        /// A type with subtypes is a category that mixes kinds of objects, which form no one block;
        /// so are names outside the hierarchy.
        /// </summary>
        public static List<GroupingStyle> GetAllowedGroups(string typeName)
        {
            var item = Find(MainLevel, typeName);
            if (item != null && item.Children.Count == 0)
                return new List<GroupingStyle> { GroupingStyle.None, GroupingStyle.Block };
            return new List<GroupingStyle> { GroupingStyle.None };
        }

        private static TSObject Build(Type type)
        {
            var item = new TSObject(type.FullName);
            foreach (var subtype in type.Assembly.GetTypes().Where(t => t.IsPublic && t.BaseType == type))
                item.Children.Add(Build(subtype));
            return item;
        }

        private static TSObject Find(TSObject item, string typeName)
        {
            if (item.Name == typeName)
                return item;
            return item.Children.Select(child => Find(child, typeName)).FirstOrDefault(found => found != null);
        }
    }
}
