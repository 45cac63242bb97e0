using ABB.Robotics.RobotStudio;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node representing an attached object.
    /// </summary>
    public class SpecialNodeAttachment : SpecialNodeReference
    {
        /// <summary>
        /// Adds nothing to the reference node; the type alone marks the child as attached to the
        /// parent.
        /// </summary>
        public SpecialNodeAttachment(ProjectObject parent, ProjectObject child)
            : base(parent, child)
        {
        }
    }
}
