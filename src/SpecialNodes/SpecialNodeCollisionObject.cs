/*
 * Child node for one graphic component of a collision group; deleting it asks the parent group
 * node to remove the referenced component from that group.
 */
namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node referencing one object of a collision group.
    /// </summary>
    public class SpecialNodeCollisionObject : SpecialNodeReference
    {
        public SpecialNodeCollisionObject(object parent, object refObj)
            : base(parent, refObj)
        {
        }

        public bool CanDelete()
        {
            // Deletion is offered for every collision object node.
            return true;
        }

        /// <summary>
        /// Assumes the parent is the SpecialNodeCollisionObjects group node; any other parent makes
        /// the cast throw.
        /// </summary>
        public void Delete()
        {
            ((SpecialNodeCollisionObjects)this.Parent).RemoveObjects(base.ReferencedObject);
        }
    }
}
