/*
 * Tree node under a work object that lists the targets of the work object's task that use it, in
 * natural display-name order. A work object whose parent is not a task has no children.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the targets that use a work object.
    /// </summary>
    public class SpecialNodeWobjObjectFrame : SpecialNodeBase
    {
        public SpecialNodeWobjObjectFrame(RsWorkObject wobj)
            : base(wobj)
        {
        }

        /// <summary>
        /// Shows the node by its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public override object Parent
        {
            get { return base.Parent; }
        }

        public override bool HasNodeChildren()
        {
            RsWorkObject wobj = (RsWorkObject)Parent;
            // The targets are found through the owning task, so the work object's parent must be
            // an RsTask.
            RsTask task = wobj.Parent as RsTask;
            if (task == null)
                return false;
            // Asks only for the first matching target, which is enough to decide whether the node
            // can expand.
            return task.FindFirstTargetByWorkObject(wobj) != null;
        }

        public override object[] GetNodeChildren()
        {
            RsWorkObject wobj = (RsWorkObject)Parent;
            RsTask task = wobj.Parent as RsTask;
            // Returns an empty array, not null, when there is no owning task.
            if (task == null)
                return new object[0];
            return task.FindTargetsByWorkObject(wobj)
                .OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter)
                .ToArray();
        }
    }
}
