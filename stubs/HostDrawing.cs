// Stand-in for the CAD host's drawing API: drawings of five kinds with user and report properties,
// the active drawing and the selection, and the drawing object types.
using System.Collections.Generic;
using Tekla.Structures.Model;

namespace Tekla.Structures.Drawing
{
    public class Drawing
    {
        private static int lastId;
        private readonly Dictionary<string, object> userProperties = new Dictionary<string, object>();

        public Drawing()
        {
            Identifier = new Identifier(++lastId);
        }

        public string Name { get; set; }

        public string Mark { get; set; }

        /// <summary>
        /// Not public, as in the host; the feature reads it by reflection.
        /// </summary>
        internal Identifier Identifier { get; private set; }

        public bool GetUserProperty(string name, ref string value)
        {
            return PropertyStore.Read(userProperties, name, ref value);
        }

        public bool GetUserProperty(string name, ref int value)
        {
            return PropertyStore.Read(userProperties, name, ref value);
        }

        public bool GetUserProperty(string name, ref double value)
        {
            return PropertyStore.Read(userProperties, name, ref value);
        }

        public void SetUserProperty(string name, object value)
        {
            userProperties[name] = value;
        }

        /// <summary>
        /// Sets a report property (NAME, TITLE, REVISION.NUMBER, a template attribute) of the
        /// drawing, as the model's report-property calls read it.
        /// </summary>
        public void SetReportProperty(string name, object value)
        {
            ModelObject.ReportProperties(Identifier)[name] = value;
        }
    }

    public class AssemblyDrawing : Drawing
    {
    }

    public class CastUnitDrawing : Drawing
    {
    }

    public class GADrawing : Drawing
    {
    }

    public class MultiDrawing : Drawing
    {
    }

    public class SinglePartDrawing : Drawing
    {
    }

    public class DrawingHandler
    {
        /// <summary>
        /// The drawing open in the editor, null when none; as the example sets it.
        /// </summary>
        public static Drawing ActiveDrawing;

        /// <summary>
        /// The drawings selected in the drawing list.
        /// </summary>
        public static readonly List<Drawing> SelectedDrawings = new List<Drawing>();

        public Drawing GetActiveDrawing()
        {
            return ActiveDrawing;
        }

        public DrawingSelector GetDrawingSelector()
        {
            return new DrawingSelector();
        }
    }

    public class DrawingSelector
    {
        public IEnumerator<Drawing> GetSelected()
        {
            return new List<Drawing>(DrawingHandler.SelectedDrawings).GetEnumerator();
        }
    }

    public class DrawingObject
    {
    }

    public class Part : DrawingObject
    {
    }

    public class Mark : DrawingObject
    {
    }

    public class Text : DrawingObject
    {
    }

    public class Line : DrawingObject
    {
    }
}
