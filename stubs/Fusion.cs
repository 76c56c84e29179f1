// Stand-in for Fusion, the MVVM framework that shows the feature's view models and carries their
// requests to the host side.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Fusion
{
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null until the view model is attached.
        /// </summary>
        public IHost Host { get; private set; }

        /// <summary>
        /// Attaches the host, then initializes the view model, as the framework does when it shows it.
        /// </summary>
        public void Attach(IHost host)
        {
            Host = host;
            Initialize();
        }

        /// <summary>
        /// The command that calls this view model's public method of that name with the command
        /// parameter, so a view binds a command handler as {Binding [MethodName]}.
        /// </summary>
        public ICommand this[string methodName]
        {
            get { return new MethodCommand(this, methodName); }
        }

        protected virtual void Initialize()
        {
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    internal sealed class MethodCommand : ICommand
    {
        private readonly object target;
        private readonly string methodName;

        public MethodCommand(object target, string methodName)
        {
            this.target = target;
            this.methodName = methodName;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            target.GetType().GetMethod(methodName).Invoke(target, new[] { parameter });
        }
    }

    /// <summary>
    /// Marks a method that a view binds as a command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandHandlerAttribute : Attribute
    {
    }

    public interface IHost
    {
        UserInterface UI { get; }

        /// <summary>
        /// Calls the host side's method named like the delegate type.
        /// </summary>
        Task Invoke<TDelegate>(Action<TDelegate> call);
    }

    public class FileType
    {
        public FileType(string name, string extension)
        {
            Name = name;
            Extension = extension;
        }

        public string Name { get; private set; }

        public string Extension { get; private set; }
    }

    public static class ListExtensions
    {
        public static void RemoveAll<T>(this IList<T> list)
        {
            list.Clear();
        }
    }

    /// <summary>
    /// The framework's host side: each request goes to the answering object's method named like
    /// the request's delegate type, with that delegate's signature.
    /// </summary>
    public class Host : IHost
    {
        private readonly object target;

        public Host(object target)
        {
            this.target = target;
            UI = new UserInterface();
        }

        public UserInterface UI { get; private set; }

        public Task Invoke<TDelegate>(Action<TDelegate> call)
        {
            var method = Delegate.CreateDelegate(typeof(TDelegate), target, typeof(TDelegate).Name);
            call((TDelegate)(object)method);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The host's file and folder dialogs.
    /// </summary>
    public class UserInterface
    {
        /// <summary>
        /// Returns the chosen paths, none when cancelled.
        /// </summary>
        public string[] ShowOpenFilePickerDialog(string title, string folder, string fileName, bool multiSelect, params FileType[] fileTypes)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = title,
                    InitialDirectory = folder,
                    FileName = fileName,
                    Multiselect = multiSelect,
                    Filter = string.Join("|", fileTypes.Select(type => type.Name + " (*." + type.Extension + ")|*." + type.Extension))
                };
            return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
        }

        /// <summary>
        /// Returns the chosen folder, null when cancelled.
        /// </summary>
        public string ShowFolderPickerDialog(string title, string folder)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = title, SelectedPath = folder })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
