using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the work objects of a task, and its joint target node.
    /// </summary>
    public class SpecialNodeTargets : SpecialNodeBase
    {
        public SpecialNodeTargets(RsTask task)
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
            RsTask task = (RsTask)Parent;
            // Joint targets also make the node expandable, through its joint target child node.
            if (task.FindFirstDataDeclarationByType(typeof(RsWorkObject)) != null)
                return true;
            return task.FindFirstDataDeclarationByType(typeof(RsJointTarget)) != null;
        }

        public override object[] GetNodeChildren()
        {
            RsTask task = (RsTask)Parent;
            // Lists work objects, sorted naturally, then the joint target node when there are
            // joint targets.
            var children = task.FindDataDeclarationsByType(typeof(RsWorkObject))
                .OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter)
                .ToList<object>();
            if (task.FindFirstDataDeclarationByType(typeof(RsJointTarget)) != null)
                children.Add(new SpecialNodeJointTargets(this));
            return children.ToArray();
        }
    }
}
