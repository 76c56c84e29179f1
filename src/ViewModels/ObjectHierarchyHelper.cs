/*
 * Builds a string tree of the object type hierarchy: a "System.Object" root whose single child is
 * ObjectHierarchy.MainLevel. Each type's children are added depth-first below it, and every node
 * gets the host.
 */
using Dwg.ObjectMapping;
using Dwg.UI.Datatypes;
using Fusion;

namespace Dwg.UI.ViewModels
{
    static class ObjectHierarchyHelper
    {
        public static Tree<string> GetObjects(IHost host)
        {
            // Initialize runs before MainLevel is read.
            ObjectHierarchy.Initialize();
            Tree<string> root = new Tree<string>("System.Object", host);
            AddChildren(root, ObjectHierarchy.MainLevel, host);
            return root;
        }

        private static void AddChildren(Tree<string> root, TSObject item, IHost host)
        {
            var child = new Tree<string>(item.Name, host);
            root.Add(child);
            foreach (var type in item.Children)
                AddChildren(child, type, host);
        }
    }
}
