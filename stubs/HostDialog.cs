// Stand-in for the CAD host's dialog API: the folders that hold property files.
using System;
using System.Collections.Generic;

namespace Tekla.Structures.Dialog.UIControls
{
    public static class EnvironmentFiles
    {
        /// <summary>
        /// The model folder, then the folders in XS_PROJECT, XS_FIRM and XS_SYSTEM; each option
        /// may hold several, separated by ';'.
        /// </summary>
        public static List<string> PropertyFileDirectories
        {
            get
            {
                var folders = new List<string>();
                var values = new List<string> { new Model.Model().GetInfo().ModelPath };
                foreach (var option in new[] { "XS_PROJECT", "XS_FIRM", "XS_SYSTEM" })
                {
                    var value = string.Empty;
                    TeklaStructuresSettings.GetAdvancedOption(option, ref value);
                    values.Add(value);
                }

                foreach (var value in values)
                    folders.AddRange(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                return folders;
            }
        }
    }
}
