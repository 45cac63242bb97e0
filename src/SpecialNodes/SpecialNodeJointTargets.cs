/*
 * Tree node nested under a SpecialNodeTargets node, listing the joint target declarations of that
 * node's task in natural display-name order.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the joint targets of a task.
    /// </summary>
    public class SpecialNodeJointTargets : SpecialNodeBase
    {
        public SpecialNodeJointTargets(SpecialNodeTargets nodetargets)
            : base(nodetargets)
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
            // The task is two levels up: this node's parent is the targets node, and that node's
            // parent is the task.
            RsTask task = ((SpecialNodeTargets)Parent).Parent as RsTask;
            return task.FindDataDeclarationsByType(typeof(RsJointTarget)).Length != 0;
        }

        public override object[] GetNodeChildren()
        {
            RsTask task = ((SpecialNodeTargets)Parent).Parent as RsTask;
            // Sorts with the UI natural-order sorter, so "jt2" is listed before "jt10".
            return task.FindDataDeclarationsByType(typeof(RsJointTarget))
                .OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter)
                .ToArray();
        }
    }
}
