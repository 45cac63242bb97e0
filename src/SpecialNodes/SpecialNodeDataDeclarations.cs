/*
 * Tree node under a task that lists the task's tool data declarations, ordered by display name
 * with the UI natural-order sorter, so "tool2" comes before "tool10". Name and Parent only pass
 * through to the base class.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the tool data declarations of a task.
    /// </summary>
    public class SpecialNodeDataDeclarations : SpecialNodeBase
    {
        public SpecialNodeDataDeclarations(RsTask task)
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
            // Casts directly, so a parent that is not an RsTask throws here, while GetNodeChildren
            // checks with as.
            return ((RsTask)Parent).FindDataDeclarationsByType(typeof(RsToolData)).Length != 0;
        }

        public override object[] GetNodeChildren()
        {
            RsTask task = Parent as RsTask;
            if (task != null)
            {
                return task.FindDataDeclarationsByType(typeof(RsToolData))
                    .OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter)
                    .ToArray();
            }
            // Reached only when the parent is not an RsTask; callers get null rather than an empty
            // array.
            return null;
        }
    }
}
