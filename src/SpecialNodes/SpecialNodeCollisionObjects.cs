/*
 * Tree node for one of the two groups of a collision set. It lists the group's graphic components
 * as SpecialNodeCollisionObject child nodes and accepts components dropped onto it. The Group
 * property looks up the group on every access, so each member works on the set's current
 * collection. Child nodes remove themselves through RemoveObjects.
 */
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the objects of one group of a collision set.
    /// </summary>
    public class SpecialNodeCollisionObjects : SpecialNodeBase
    {
        /// <summary>
        /// 0 selects FirstGroup; any other value, such as 1 or -1, selects SecondGroup.
        /// </summary>
        private int m_group;
        /// <summary>
        /// Child nodes are kept here and synced to the group contents on each GetNodeChildren call
        /// rather than created directly.
        /// </summary>
        private ReferenceNodeCollection m_RefNodes;

        public SpecialNodeCollisionObjects(CollisionSet collisionSet, int group)
            : base(collisionSet)
        {
            m_group = group;
            m_RefNodes = new ReferenceNodeCollection(typeof(SpecialNodeCollisionObject));
        }

        private CollisionObjectCollection Group
        {
            get
            {
                CollisionSet collisionSet = (CollisionSet)Parent;
                if (m_group != 0)
                    return collisionSet.SecondGroup;
                return collisionSet.FirstGroup;
            }
        }

        public override bool HasNodeChildren()
        {
            return Group.Count > 0;
        }

        public override object[] GetNodeChildren()
        {
            m_RefNodes.Sync(this, Group.ToArray());
            return m_RefNodes.ToArray();
        }

        public override bool CanDrop(object[] objects, bool copy)
        {
            foreach (object obj in objects)
            {
                GraphicComponent gc = obj as GraphicComponent;
                // One item that is not a GraphicComponent, or is already in the group, rejects the
                // whole drop; an empty array is accepted.
                if (gc == null || Group.Contains(gc))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Relies on CanDrop having accepted the items: the copy flag is ignored and a
        /// non-GraphicComponent makes the cast throw.
        /// </summary>
        public override bool DropObjects(object[] arr, bool copy)
        {
            foreach (object obj in arr)
            {
                Group.Add((GraphicComponent)obj);
            }
            return true;
        }

        /// <summary>
        /// Called from a child node's Delete with that node's referenced object.
        /// </summary>
        public void RemoveObjects(object obj)
        {
            Group.Remove((GraphicComponent)obj);
        }
    }
}
