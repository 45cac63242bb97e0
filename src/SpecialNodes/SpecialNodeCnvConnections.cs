/*
 * Tree node under a conveyor whose children are the connections in the conveyor's layout. Both
 * members read the layout's connection collection from the parent.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the connections of a conveyor.
    /// </summary>
    public class SpecialNodeCnvConnections : SpecialNodeBase
    {
        public SpecialNodeCnvConnections(Conveyor cnv)
            : base(cnv)
        {
        }

        public override bool HasNodeChildren()
        {
            // Counts the whole sequence just to test for emptiness, so this costs as much as
            // listing the connections.
            return ((Conveyor)Parent).Layout.ConveyorConnections.Count() > 0;
        }

        public override object[] GetNodeChildren()
        {
            return ((Conveyor)Parent).Layout.ConveyorConnections.ToArray();
        }
    }
}
