/*
 * Checks the type tree that ObjectHierarchyHelper.GetObjects builds and the grouping styles
 * ObjectHierarchy allows for each type name. The first test walks the tree down from its
 * System.Object root. The second asks about a leaf type, a parent type and an unknown name.
 */
using System.Collections.Generic;
using System.Linq;
using Dwg.ObjectMapping;
using Dwg.UI.ViewModels;
using Xunit;

namespace Dwg.UIFeature.Tests
{
    public class ObjectHierarchyTests
    {
        [Fact]
        public void DrawingObjectTypesNestUnderSystemObject()
        {
            var root = ObjectHierarchyHelper.GetObjects(null);

            Assert.Equal("System.Object", root.Value);
            // Assert.Single fails unless DrawingObject is the root's only child, and it returns
            // that node for the checks below.
            var drawingObject = Assert.Single(root.Children);
            Assert.Equal("Tekla.Structures.Drawing.DrawingObject", drawingObject.Value);
            Assert.Equal(
                new[] { "Tekla.Structures.Drawing.Line", "Tekla.Structures.Drawing.Mark", "Tekla.Structures.Drawing.Part", "Tekla.Structures.Drawing.Text" },
                drawingObject.Children.Select(child => child.Value).OrderBy(name => name));
            // Assert.Same requires FindByValue to return the very node already in the tree, not an
            // equal copy.
            Assert.Same(drawingObject.Children.Single(child => child.Value == "Tekla.Structures.Drawing.Mark"), root.FindByValue("Tekla.Structures.Drawing.Mark"));
            Assert.Null(root.FindByValue("Tekla.Structures.Drawing.Unknown"));
        }

        [Fact]
        public void OnlyATypeWithoutSubtypesMayBeGroupedAsABlock()
        {
            // The returned root is not used; the hierarchy is built here so this test does not
            // depend on the first test having run.
            ObjectHierarchyHelper.GetObjects(null);

            Assert.Equal(new List<GroupingStyle> { GroupingStyle.None, GroupingStyle.Block }, ObjectHierarchy.GetAllowedGroups("Tekla.Structures.Drawing.Part"));
            Assert.Equal(new List<GroupingStyle> { GroupingStyle.None }, ObjectHierarchy.GetAllowedGroups("Tekla.Structures.Drawing.DrawingObject"));
            Assert.Equal(new List<GroupingStyle> { GroupingStyle.None }, ObjectHierarchy.GetAllowedGroups("Tekla.Structures.Drawing.Unknown"));
        }
    }
}
