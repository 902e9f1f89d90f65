using System.Collections.Generic;
using System.ComponentModel;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// A node of the math tool's tree of operand choices: the root, a group of the operands whose
    /// names share a dotted path, or an operand and its parts. Every node follows the operand
    /// list's view model, so a node can refresh what it shows when the chosen operands change.
    /// </summary>
    public class MathOperandListNode : ViewModelBase
    {
        private readonly SensorContext _SensorContext;
        private readonly MathOperandListNode _Parent;
        private readonly string _ID;
        private readonly MathOperandListValueViewModel _ListValueViewModel;
        private bool _IsExpanded;

        protected readonly List<MathOperandListNode> _children = new List<MathOperandListNode>();

        public MathOperandListNode(SensorContext sensorContext, MathOperandListNode parent, string id, MathOperandListValueViewModel listValueViewModel)
        {
            _SensorContext = sensorContext;
            _Parent = parent;
            _ID = id;
            _ListValueViewModel = listValueViewModel;

            // A weak subscription, so the list view model does not keep the nodes alive; nodes
            // above the shown root are dropped once the tree is collapsed.
            _ListValueViewModel.PropertyChangedWeakSubscribe(this, (t, s, e) => t.ListValueViewModel_PropertyChanged(s, e));
        }

        /// <summary>
        /// Builds the tree from the operands the sensor offers. Each operand is filed by the name
        /// of the result it stands for ("Sensor.Inspection.Tools.Blob.Results.Count"): one group
        /// per level of the dotted path, then a leaf named by the last part. Without a sensor, or
        /// for an operand whose result the inspection does not hold, nothing is added.
        /// </summary>
        public static MathOperandListNode CreateTree(SensorContext sensorContext, MathOperandListValueViewModel listValueViewModel, IEnumerable<OperandListItem> possibleEntries)
        {
            var root = new MathOperandListNode(sensorContext, null, "root", listValueViewModel);

            var sensor = sensorContext.InspectionNotifier.Sensor;
            if (sensor == null)
                return root;

            // Groups are shared by every operand under the same partial path.
            var groups = new Dictionary<string, MathOperandListNode>();

            foreach (var entry in possibleEntries)
            {
                var value = entry.FindValue(sensor.Inspection);
                if (value == null)
                    continue;

                var path = value.TextID.Split('.');
                var parent = root;
                for (int i = 0; i < path.Length - 1; i++)
                {
                    var partialPath = string.Join(".", path, 0, i + 1);
                    MathOperandListNode group;
                    if (!groups.TryGetValue(partialPath, out group))
                    {
                        group = new MathOperandListGroup(sensorContext, parent, path[i], partialPath, listValueViewModel);
                        parent._children.Add(group);
                        groups.Add(partialPath, group);
                    }
                    parent = group;
                }

                var id = path[path.Length - 1];
                MathOperandListNode leaf;
                if (value is AggregateDataValue)
                    leaf = new MathOperandListAggregateItem(sensorContext, parent, id, entry, listValueViewModel);
                else if (entry.OptionalRegex != "")
                    leaf = new MathOperandListRegexItem(sensorContext, parent, id, entry, value, listValueViewModel);
                else
                    leaf = new MathOperandListValueItem(sensorContext, parent, id, entry, value, listValueViewModel);
                parent._children.Add(leaf);
            }

            return root;
        }

        public SensorContext SensorContext { get { return _SensorContext; } }

        /// <summary>
        /// Null for the root.
        /// </summary>
        public MathOperandListNode Parent { get { return _Parent; } }

        public string ID { get { return _ID; } }

        public MathOperandListValueViewModel ListValueViewModel { get { return _ListValueViewModel; } }

        public IReadOnlyList<MathOperandListNode> Children { get { return _children; } }

        /// <summary>
        /// The whole subtree below this node, depth first.
        /// </summary>
        public IEnumerable<MathOperandListNode> ChildrenRecursive
        {
            get
            {
                foreach (var child in _children)
                {
                    yield return child;

                    foreach (var c in child.ChildrenRecursive)
                        yield return c;
                }
            }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { Set(() => IsExpanded, ref _IsExpanded, value); }
        }

        /// <summary>
        /// Called for every change of the list view model. The node itself shows nothing that
        /// depends on it; overrides call the base.
        /// </summary>
        protected virtual void ListValueViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// A node the user can tick: it stands for one operand, and is ticked while the chosen
    /// operands hold it.
    /// </summary>
    public interface IMathOperandSelectable
    {
        bool IsSelected { get; }

        OperandListItem Item();
    }

    /// <summary>
    /// An operand that picks results by a name pattern: either all of them (ItemRegex null) or
    /// those whose names match ItemRegex.
    /// </summary>
    public interface IMathOperandListRegex
    {
        string ItemRegex { get; set; }

        bool IsSelected { get; }
    }
}
