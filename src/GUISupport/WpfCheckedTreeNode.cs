using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Model of a node in a checked tree: text, check state, image and children. It holds no WPF
    /// type, so it loads where WPF is missing.
    /// </summary>
    public class WpfCheckedTreeNode
    {
        public WpfCheckedTreeNode()
        {
            Children = new WpfCheckedTreeNodeCollection(this);
        }

        public object Tag { get; set; }
        public string Text { get; set; }
        public bool IsChecked { get; set; }
        public Image Image { get; set; }
        public WpfCheckedTreeNode Parent { get; internal set; }
        public WpfCheckedTreeNodeCollection Children { get; }

        /// <summary>
        /// The ancestors, nearest first, starting with this node when includeSelf is set.
        /// </summary>
        public IEnumerable<WpfCheckedTreeNode> Ancestors(bool includeSelf)
        {
            for (WpfCheckedTreeNode node = includeSelf ? this : Parent; node != null; node = node.Parent)
                yield return node;
        }
    }

    /// <summary>
    /// The children of a node; adding one makes the node its parent.
    /// </summary>
    public class WpfCheckedTreeNodeCollection : Collection<WpfCheckedTreeNode>
    {
        private readonly WpfCheckedTreeNode m_owner;

        public WpfCheckedTreeNodeCollection(WpfCheckedTreeNode owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, WpfCheckedTreeNode item)
        {
            base.InsertItem(index, item);
            item.Parent = m_owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }
}
