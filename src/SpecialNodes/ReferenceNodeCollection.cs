using System;
using System.Collections.Generic;
using System.Linq;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Reference nodes of one type for a list of objects. A node is kept, as the same instance,
    /// while its object stays in the list.
    /// </summary>
    public class ReferenceNodeCollection
    {
        private readonly Type m_nodeType;
        private List<SpecialNodeReference> m_nodes = new List<SpecialNodeReference>();

        public ReferenceNodeCollection(Type nodeType)
        {
            m_nodeType = nodeType;
        }

        /// <summary>
        /// Makes the nodes follow refs, in its order: existing nodes are reused, new ones are made
        /// with (parent, ref), and nodes whose object is gone are dropped.
        /// </summary>
        public void Sync(object parent, object[] refs)
        {
            var nodes = new List<SpecialNodeReference>();
            foreach (object refObj in refs)
            {
                SpecialNodeReference node = m_nodes.FirstOrDefault(n => n.ReferencedObject == refObj);
                nodes.Add(node ?? (SpecialNodeReference)Activator.CreateInstance(m_nodeType, parent, refObj));
            }
            m_nodes = nodes;
        }

        public SpecialNodeReference[] ToArray()
        {
            return m_nodes.ToArray();
        }
    }
}
