/*
 * Tree node under a mechanism that lists frames: first the frames tied to tool data or flanges,
 * then the mechanism's own visible, named frames. The first group depends on whether the mechanism
 * is a tool.
 */
using System.Collections;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node listing the frames of a mechanism model.
    /// </summary>
    public class SpecialNodeModelFrames : SpecialNodeBase
    {
        public SpecialNodeModelFrames(Mechanism mech)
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
            // Always reports children, even if the list built below would be empty.
            return true;
        }

        public override object[] GetNodeChildren()
        {
            ArrayList children = new ArrayList();
            Mechanism mech = Parent as Mechanism;
            // A tool mechanism adds one frame per tool data entry; any other mechanism type adds
            // one frame per flange instead.
            if (mech.MechanismType == MechanismType.Tool)
            {
                foreach (ToolDataInfo toolDataInfo in mech.GetToolDataInfo())
                {
                    children.Add(toolDataInfo.GetFrame());
                }
            }
            else
            {
                foreach (Flange flange in mech.GetFlanges())
                {
                    children.Add(flange.GetFrame());
                }
            }

            // Unnamed or hidden frames are left out; the tool data or flange frames added above
            // are not checked this way.
            foreach (Frame frame in mech.Frames)
            {
                if (frame.UIVisible && !string.IsNullOrEmpty(frame.Name))
                    children.Add(frame);
            }
            return children.ToArray();
        }
    }
}
