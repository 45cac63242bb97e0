/*
 * Tree node under a task that lists the task's path procedures in natural display-name order. Name
 * and Parent only pass through to the base class.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the path procedures of a task.
    /// </summary>
    public class SpecialNodePaths : SpecialNodeBase
    {
        public SpecialNodePaths(RsTask task)
            : base(task)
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
            // Tests the collection count, so a task without path procedures shows no expander.
            return ((RsTask)Parent).PathProcedures.Count > 0;
        }

        public override object[] GetNodeChildren()
        {
            // The natural-order sorter puts "Path_2" before "Path_10".
            return ((RsTask)Parent).PathProcedures
                .OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter)
                .ToArray();
        }
    }
}
