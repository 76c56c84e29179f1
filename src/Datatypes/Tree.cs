using System.Collections.ObjectModel;
using Fusion;

namespace Dwg.UI.Datatypes
{
    /// <summary>
    /// A value with child trees, shown as a view model.
    /// </summary>
    public class Tree<T> : ViewModel
    {
        public Tree(T value, IHost host)
        {
            Value = value;
            Children = new ObservableCollection<Tree<T>>();
            Attach(host);
        }

        public T Value { get; private set; }

        public ObservableCollection<Tree<T>> Children { get; private set; }

        public void Add(Tree<T> child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// This tree or its first descendant, depth first, holding the value; null when none.
        /// </summary>
        public Tree<T> FindByValue(T value)
        {
            if (Equals(Value, value))
                return this;
            foreach (var child in Children)
            {
                var found = child.FindByValue(value);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
