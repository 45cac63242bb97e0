using System;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// The states of an object that a state tree node writes.
    /// </summary>
    [Flags]
    public enum ObjectStates
    {
        None = 0,
        DynamicProperty = 1,
        IOSignal = 2,
        Transform = 4,
        Visible = 8,
        AttachmentParent = 16,
        JointValues = 32,
        PersVariable = 64,
        IOSignalProp = 128
    }
}
