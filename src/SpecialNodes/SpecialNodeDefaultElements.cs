/*
 * Tree node under a station whose children are the tasks ControllerHelper returns for that
 * station. Each member queries the helper separately; the children are not sorted here.
 */
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the tasks of a station.
    /// </summary>
    public class SpecialNodeDefaultElements : SpecialNodeBase
    {
        public SpecialNodeDefaultElements(Station stn)
            : base(stn)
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
            // A station with no tasks gives an empty array, so the node is not expandable.
            return ControllerHelper.GetTasksFromStation((Station)Parent).Length != 0;
        }

        public override object[] GetNodeChildren()
        {
            Station station = (Station)Parent;
            return ControllerHelper.GetTasksFromStation(station);
        }
    }
}
