/*
 * Holds one editable mapping rule row and raises property change notifications for the view. The
 * row keeps a reference to its owning RulesViewModel, whose shared Layers list collects each layer
 * name the row is given. Choosing an object type narrows the offered groupings to those
 * ObjectHierarchy allows for it, and a grouping that no longer fits moves to None.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Dwg.ObjectMapping;
using Dwg.UI.Datatypes;
using Fusion;

namespace Dwg.UI.ViewModels
{
    public class RuleItemViewModel : ViewModel
    {
        /// <summary>
        /// Father is set first because the Layer setter writes to its Layers list. Grouping is set
        /// while Groupings still lists every GroupingStyle value, so it is accepted here. The
        /// ObjectType assignment that follows narrows the list and checks the grouping again.
        /// </summary>
        public RuleItemViewModel(
            RulesViewModel father,
            bool include,
            Tree<string> objectType,
            string filter,
            GroupingStyle grouping,
            string layer,
            AttributeStyle color,
            AttributeStyle lineWeight,
            AttributeStyle lineStyle,
            bool paperSpace)
        {
            this.Father = father;
            this.Filter = filter;
            this.Include = include;
            this.PaperSpace = paperSpace;
            this.Layer = layer;
            this.Grouping = grouping;
            this.Color = color;
            this.LineWeight = lineWeight;
            this.LineStyle = lineStyle;
            this.ObjectType = objectType;
        }

        private RulesViewModel Father { get; set; }

        public bool Include
        {
            get
            {
                return this.include;
            }

            set
            {
                this.include = value;
                this.RaisePropertyChanged("Include");
            }
        }

        public bool PaperSpace
        {
            get { return this.paperSpace; }
            set
            {
                this.paperSpace = value;
                this.RaisePropertyChanged("PaperSpace");
            }
        }

        public GroupingStyle Grouping
        {
            get
            {
                return this.grouping;
            }

            set
            {
                // A value not in the current Groupings list is stored as None rather than
                // rejected, and the change is announced either way.
                if (this.Groupings.Contains(value))
                {
                    this.grouping = value;
                }
                else
                {
                    this.grouping = GroupingStyle.None;
                }

                this.RaisePropertyChanged("Grouping");
            }
        }

        /// <summary>
        /// Starts with every GroupingStyle value, so any grouping is accepted until an object type
        /// has been set.
        /// </summary>
        private ReadOnlyCollection<GroupingStyle> groupings = new ReadOnlyCollection<GroupingStyle>(
            System.Enum.GetValues(typeof(GroupingStyle))
            .Cast<GroupingStyle>()
            .ToList());

        public ReadOnlyCollection<GroupingStyle> Groupings
        {
            get
            {
                return this.groupings;
            }

            // Sets the list without notifying; the ObjectType setter raises the Groupings change
            // itself.
            set
            {
                this.groupings = value;
            }
        }

        public Tree<string> ObjectType
        {
            get
            {
                return this.objectType;
            }

            set
            {
                // Only a different tree node triggers the work, so assigning the same node again
                // does not recheck the grouping.
                if (this.objectType != value)
                {
                    var allowed = ObjectHierarchy.GetAllowedGroups(value.Value);
                    this.Groupings = new ReadOnlyCollection<GroupingStyle>(allowed);
                    // Reassigning Grouping runs its setter against the new list, so a grouping the
                    // new type does not allow falls back to None. This happens before objectType
                    // is stored, so listeners to Grouping and Groupings still read the old
                    // ObjectType.
                    this.Grouping = this.Grouping;

                    this.RaisePropertyChanged("Groupings");
                    this.objectType = value;
                    this.RaisePropertyChanged("ObjectType");
                }
            }
        }

        public string Filter
        {
            get { return this.filter; }
            set
            {
                this.filter = value;
                this.RaisePropertyChanged("Filter");
            }
        }

        public string Layer
        {
            get { return this.layer; }
            set
            {
                // Names are upper-cased and trimmed, as RulesViewModel.Layers does to its list, so
                // " wall " and "WALL" count as one layer. An empty result is ignored without
                // notification and the old value stays; in a row built with an empty name, that
                // old value is null.
                value = value.ToUpperInvariant().Trim();

                if (value != string.Empty)
                {
                    this.layer = value;
                    // This setter only adds to the shared list and adds each name once.
                    if (!this.Father.Layers.Contains(this.layer))
                    {
                        this.Father.Layers.Add(this.layer);
                    }

                    this.RaisePropertyChanged("Layer");
                }
            }
        }

        public AttributeStyle LineWeight
        {
            get { return this.lineWeight; }
            set
            {
                // The attribute style setters notify only on an actual change. Include, PaperSpace
                // and Filter notify on every assignment.
                if (this.lineWeight != value)
                {
                    this.lineWeight = value;
                    this.RaisePropertyChanged("LineWeight");
                }
            }
        }

        public AttributeStyle LineStyle
        {
            get { return this.lineStyle; }
            set
            {
                if (this.lineStyle != value)
                {
                    this.lineStyle = value;
                    this.RaisePropertyChanged("LineStyle");
                }
            }
        }

        public AttributeStyle Color
        {
            get { return this.color; }
            set
            {
                if (this.color != value)
                {
                    this.color = value;
                    this.RaisePropertyChanged("Color");
                }
            }
        }

        private bool include;
        private GroupingStyle grouping;
        private bool paperSpace;
        private Tree<string> objectType;
        private string filter;
        private AttributeStyle color;
        private AttributeStyle lineWeight;
        private AttributeStyle lineStyle;
        private string layer;
    }
}
