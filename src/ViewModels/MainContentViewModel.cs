/*
 * Keeps the list of attribute file names, loads the chosen file and saves under a typed name
 * through delegates handed to the host. SaveFileText adopts an existing name matched
 * case-insensitively and sets IsSaveNameValid. SaveAttributes then adds and selects that name.
 * AttributeFile only loads when the name differs from the save text, so the file just saved is not
 * reloaded.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Fusion;
using System.Windows;
using System.Windows.Controls;

namespace Dwg.UI.ViewModels
{
    using System;
    public class MainContentViewModel : ViewModel
    {
        private bool isSaveNameValid;
        public MainContentViewModel(ObservableCollection<string> attributeFiles)
        {
            AttributeFiles = attributeFiles;
        }

        public ObservableCollection<string> AttributeFiles { get; private set; }


        public bool IsSaveNameValid
        {
            get { return isSaveNameValid; }
            set
            {
                if (value != isSaveNameValid)
                {
                    isSaveNameValid = value;
                    RaisePropertyChanged("IsSaveNameValid");
                }
            }
        }

        string saveFileText = string.Empty;
        string attributeFile = string.Empty;

        private delegate void LoadAttributes(string attributefile);
        private delegate void SaveAttrib();

        protected override void Initialize()
        {
            // The "standard" file is loaded at start only when it is in the list.
            if (AttributeFiles.Contains("standard"))
                Host.Invoke<LoadAttributes>(m => m("standard"));
        }
        async void LoadAttrib()
        {
            await Host.Invoke<LoadAttributes>(m => m(AttributeFile));
        }
        public string AttributeFile
        {
            get { return attributeFile; }
            set
            {
                attributeFile = value;
                if (SaveFileText != value)
                    LoadAttrib();
            }
        }

        [CommandHandler]
        public void SaveAttributes(object parameter)
        {
            // The name is added before it is selected, so AttributeFile names an entry of the
            // list.
            if (!AttributeFiles.Contains(saveFileText))
                AttributeFiles.Add(saveFileText);
            AttributeFile = saveFileText;
            RaisePropertyChanged("AttributeFiles");
            RaisePropertyChanged("AttributeFile");
            Host.Invoke<SaveAttrib>(m => m());
        }
        public string SaveFileText
        {
            get { return saveFileText; }
            set
            {
                var found = false;
                for (var i = 0; i < AttributeFiles.Count; i++)
                {
                    // A name matching an entry case-insensitively takes that entry's spelling,
                    // e.g. "STANDARD" becomes "standard", so the same file is not added twice.
                    if (String.Equals(AttributeFiles.ElementAt(i), value, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        saveFileText = AttributeFiles.ElementAt(i);
                        break;
                    }
                }
                if (!found)
                    saveFileText = value;
                // Empty or whitespace-only names are invalid.
                IsSaveNameValid = saveFileText.Trim() != string.Empty;
            }
        }
    }
}
