/*
 * Tree node under a mechanism whose children are the mechanism's graphic components that are
 * visible in the UI, kept in the mechanism's own order.
 */
using System.Collections;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the visible links of a mechanism.
    /// </summary>
    public class SpecialNodeLinks : SpecialNodeBase
    {
        public SpecialNodeLinks(Mechanism mech)
            : base(mech)
        {
        }

        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        public override object Parent
        {
            get { return base.Parent; }
        }

        public override bool HasNodeChildren()
        {
            // Always reports children, even when every component is hidden, so expanding the node
            // can show an empty list.
            return true;
        }

        public override object[] GetNodeChildren()
        {
            Mechanism mech = (Mechanism)Parent;
            ArrayList children = new ArrayList();
            foreach (GraphicComponent gc in mech.GraphicComponents)
            {
                // Hidden components are skipped, so a mechanism with three components, one hidden,
                // yields two children.
                if (gc.UIVisible)
                    children.Add(gc);
            }
            return children.ToArray();
        }
    }
}
