/*
 * Holds the parent object fixed at construction and a name that stays null until set. Every member
 * is virtual, so a subclass can replace the parent or the name as well as the child and drop
 * behaviour.
 */
namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Browser node over a parent object. By default it has no children and refuses drops.
    /// </summary>
    public abstract class SpecialNodeBase
    {
        private readonly object m_parent;
        private string m_name;

        protected SpecialNodeBase(object parent)
        {
            m_parent = parent;
        }

        public virtual object Parent
        {
            get { return m_parent; }
        }

        public virtual string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public virtual bool HasNodeChildren()
        {
            return false;
        }

        public virtual object[] GetNodeChildren()
        {
            // Returns a new empty array on each call rather than null, so callers can enumerate
            // the result without a null check.
            return new object[0];
        }

        public virtual bool CanDrop(object[] objects, bool copy)
        {
            return false;
        }

        public virtual bool DropObjects(object[] arr, bool copy)
        {
            return false;
        }
    }
}
