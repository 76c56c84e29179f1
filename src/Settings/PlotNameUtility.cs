/*
 * Builds plot file names for drawings from advanced options. GetPlotFilePattern picks the name
 * pattern set for the drawing's exact type. ExpandPlotFileNamePattern replaces the attribute names
 * in that pattern with drawing properties read through a PropertyHandler, and turns characters not
 * allowed in file names into underscores. For the drawing name attribute, PlotFileGetDipFile
 * reduces the raw NAME property to the text inside its first brackets, or to the older form from
 * PlotFileGetOldDipFile when no bracket pair is found. Whether dots may stay in that name comes
 * from a delegate, which GetUseDrawingNameAsPlotFileName can serve.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Tekla.Structures;
using Tekla.Structures.Drawing;

namespace Dwg.UI.Settings
{
    internal static class PlotNameUtility
    {
        /// <summary>
        /// Reads the advanced option as a boolean. The local starts false, and that is the value
        /// returned if the call leaves it untouched.
        /// </summary>
        public static bool GetUseDrawingNameAsPlotFileName()
        {
            bool useDrawingName = false;
            TeklaStructuresSettings.GetAdvancedOption("XS_USE_DRAWING_NAME_AS_PLOT_FILE_NAME", ref useDrawingName);
            return useDrawingName;
        }

        /// <summary>
        /// Builds the older name form: the first character, an underscore, then everything from the
        /// first space on. The regex captures that remainder after skipping the leading run of
        /// non-space characters. For "W 1001" this gives "W_ 1001"; a name without spaces, such as
        /// "W1001", gives "W_", and an empty name gives "_".
        /// </summary>
        private static string PlotFileGetOldDipFile(string drawingName)
        {
            var newFilename = new StringBuilder();
            if (drawingName.Length > 0)
            {
                newFilename.Append(drawingName[0]);
            }

            newFilename.Append('_');
            var numberRegex = new Regex("^[^ ]*(.*)$");
            var match = numberRegex.Match(drawingName);
            newFilename.Append(match.Groups[1]);
            return newFilename.ToString();
        }

        /// <summary>
        /// With usePrefix, a leading 'M' or 'G' of the name is kept in front of the bracketed text,
        /// so "M[5]" gives "M5". Dots stay only when allowOriginal is set and the delegate returns
        /// true; otherwise "A[12.3]" gives "12_3". Slashes and backslashes always become
        /// underscores.
        /// </summary>
        private static string PlotFileGetDipFile(
            string drawingName,
            bool allowOriginal,
            bool usePrefix,
            Func<bool> useDrawingNameAsPlotFileName)
        {
            var newFilename = new StringBuilder();
            if (usePrefix && drawingName.Length > 0)
            {
                if (drawingName[0] == 'M')
                {
                    newFilename.Append('M');
                }
                else if (drawingName[0] == 'G')
                {
                    newFilename.Append('G');
                }
            }

            var startIndex = drawingName.IndexOf('[');
            var endIndex = drawingName.IndexOf(']');
            // The first ']' must come after the first '['. In "]x[y]" it comes before, so the
            // older form is used instead.
            if (startIndex >= 0 && endIndex >= 0 && endIndex > startIndex)
            {
                startIndex++;
                newFilename.Append(drawingName.Substring(startIndex, endIndex - startIndex));
            }
            else
            {
                // Clearing drops any 'M' or 'G' prefix appended above, so the older form never
                // carries it.
                newFilename.Clear();
                newFilename.Append(PlotFileGetOldDipFile(drawingName));
            }

            for (var i = 0; i < newFilename.Length; i++)
            {
                // While allowOriginal is true, the delegate is called once for each character of
                // the name.
                if (allowOriginal == false || useDrawingNameAsPlotFileName() == false)
                {
                    if (newFilename[i] == '.')
                    {
                        newFilename[i] = '_';
                    }
                }

                if (newFilename[i] == '\\' || newFilename[i] == '/')
                {
                    newFilename[i] = '_';
                }
            }

            return newFilename.ToString();
        }

        /// <summary>
        /// Compares the exact runtime type, so a subclass of one of these drawing types gets no
        /// pattern. Any other type returns the empty string.
        /// </summary>
        public static string GetPlotFilePattern(Drawing drawing)
        {
            var drawingType = drawing.GetType();

            var pattern = string.Empty;
            if (drawingType == typeof(AssemblyDrawing))
            {
                TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_A", ref pattern);
            }
            else if (drawingType == typeof(CastUnitDrawing))
            {
                TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_C", ref pattern);
            }
            else if (drawingType == typeof(GADrawing))
            {
                TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_G", ref pattern);
            }
            else if (drawingType == typeof(MultiDrawing))
            {
                TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_M", ref pattern);
            }
            else if (drawingType == typeof(SinglePartDrawing))
            {
                TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_W", ref pattern);
            }

            return pattern;
        }

        /// <summary>
        /// Splits the pattern on '%' and handles each piece on its own. A piece that AttrRegex
        /// matches is read as an optional TPL: or UDA: prefix, a name, and an optional text after
        /// '?'. Pieces are not told apart by whether they stood between percent signs. The '%'
        /// signs are therefore dropped, and literal text that equals a known name is expanded too.
        /// For "DWG_%REV?R%" with revision 2 the result is "DWG_R"; with revision 0 it is "DWG_".
        /// </summary>
        public static string ExpandPlotFileNamePattern(
            Drawing drawing,
            string pattern,
            PropertyHandler reportPropertyHandler,
            Func<bool> useDrawingNameAsPlotFileName)
        {
            var expandedPlotFileName = new StringBuilder();
            var strings = pattern.Split('%');
            foreach (var s in strings)
            {
                var attrMatch = AttrRegex.Match(s);
                if (attrMatch.Success)
                {
                    var attrType = attrMatch.Groups[1].Value;
                    var attrName = attrMatch.Groups[2].Value;
                    var replaceText = attrMatch.Groups[3].Value;

                    var value = string.Empty;
                    // A prefix is checked before any known name. So "TPL:NAME" gives the raw NAME
                    // property, without the bracket handling below.
                    if (attrType == "TPL:")
                    {
                        value = reportPropertyHandler.GetReportProperty(drawing, attrName);
                    }
                    else if (attrType == "UDA:")
                    {
                        value = reportPropertyHandler.GetUserProperty(drawing, attrName);
                    }
                    else if (DrawingNameRegex.IsMatch(attrName))
                    {
                        var nameMatch = DrawingNameRegex.Match(attrName);
                        // The name is built without the M/G prefix, and dots are kept if the
                        // delegate allows them. The modifier then works on the name's last
                        // underscore.
                        var name = PlotFileGetDipFile(reportPropertyHandler.GetReportProperty(drawing, "NAME"), true, false, useDrawingNameAsPlotFileName);

                        // With no underscore, lastIndex is -1 and both modifiers leave the name as
                        // it is. Example: "[12.3]" with dots replaced gives "12_3"; "NAME." then
                        // makes it "123" and "NAME.-" makes it "12-3".
                        var lastIndex = name.LastIndexOf('_');
                        var modifier = nameMatch.Groups[1].ToString();
                        if (modifier == ".")
                        {
                            // Remove post
                            if (lastIndex >= 0)
                            {
                                name = name.Substring(0, lastIndex) + name.Substring(lastIndex + 1);
                            }
                        }
                        else if (modifier.Length == 2)
                        {
                            // Set post (filter actually allows anything to be set should we wish to allow it)
                            var post = modifier[1];
                            // A slash or backslash as the new character is ignored, leaving the
                            // name unchanged.
                            if (lastIndex >= 0 && post != '/' && post != '\\')
                            {
                                name = string.Concat(name.Substring(0, lastIndex), post.ToString(), name.Substring(lastIndex + 1));
                            }
                        }

                        value = name;
                    }
                    else if (attrName == "REV" || attrName == "REVISION" || attrName == "DRAWING_REVISION" ||
                             attrName == "REVISION_NUMBER")
                    {
                        value = reportPropertyHandler.GetReportProperty(drawing, "REVISION.NUMBER");
                        // A revision number of "0" counts as no revision. It adds nothing, and the
                        // '?' text is not used either.
                        if (value == "0")
                        {
                            value = string.Empty;
                        }
                    }
                    else if (attrName == "REV_MARK" || attrName == "REVISION_MARK" || attrName == "DRAWING_REVISION_MARK")
                    {
                        value = reportPropertyHandler.GetReportProperty(drawing, "REVISION.MARK");
                    }
                    else if (attrName == "TITLE" || attrName == "DRAWING_TITLE")
                    {
                        value = reportPropertyHandler.GetReportProperty(drawing, "TITLE");
                    }
                    else
                    {
                        // An unknown name is copied back as the whole piece, prefix and '?' text
                        // included, and it skips the character replacement below.
                        expandedPlotFileName.Append(attrMatch.Groups[0].Value);
                        continue;
                    }

                    // The '?' text replaces any value except an empty one or "0", so it acts as a
                    // marker shown only when the property has a value. A plain "0" value is kept
                    // as it is.
                    if (replaceText != string.Empty && value != string.Empty && value != "0")
                    {
                        value = replaceText;
                    }

                    // Replaces each of < > : " / \ | ? * with an underscore, in a '?' text as
                    // well.
                    value = new Regex("[<>:\"/\\\\|?*]").Replace(value, "_");
                    expandedPlotFileName.Append(value);
                }
                else
                {
                    expandedPlotFileName.Append(s);
                }
            }

            return expandedPlotFileName.ToString();
        }

        /// <summary>
        /// Group 1 is the optional prefix, group 2 the name up to any '?' or '%', and group 3 the
        /// text after the first '?'. A piece that is empty or starts with '?' does not match and is
        /// copied unchanged.
        /// </summary>
        private static readonly Regex AttrRegex = new Regex(@"^((?:TPL:)|(?:UDA:))?([^%?]+)(?:\?([^%]*))?$");
        /// <summary>
        /// Accepts NAME or DRAWING_NAME on its own, followed by a dot, or by a dot and one
        /// character; group 1 holds that suffix.
        /// </summary>
        private static readonly Regex DrawingNameRegex = new Regex(@"^(?:NAME|DRAWING_NAME)(\.|\..|)$");
    }
}
