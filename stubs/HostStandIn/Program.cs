// Stand-in for the host's program data and robot controllers: plain data holders, written from
// the add-in's calls. The controller is a device: an in-memory stand-in whose values the host's
// part sets.
using System;
using System.ComponentModel;
using System.Linq;
using RobotStudio.Services.Controller;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class RsIrc5Controller : ProjectObject
    {
        readonly ControllerConnection m_connection = new ControllerConnection();

        public static MechanicalUnit[] FindMechanicalUnitsByTask(RsTask task)
        {
            return task.Parent == null ? new MechanicalUnit[0]
                : task.Parent.Children.OfType<MechanicalUnit>().Where(mu => mu.Task == task).ToArray();
        }

        public ControllerConnection GetControllerConnection() => m_connection;
    }

    public class MechanicalUnit : ProjectObject
    {
        public RsTask Task { get; set; }
        public ConveyorConnection ConveyorConnection { get; set; }

        public ConveyorConnection GetConveyorConnection() => ConveyorConnection;
    }

    /// <summary>
    /// A task: its data declarations, targets and path procedures are its children.
    /// </summary>
    public class RsTask : ProjectObject
    {
        public RsTask()
        {
            PathProcedures = new ChildCollection<RsPathProcedure>(this);
        }

        public ChildCollection<RsPathProcedure> PathProcedures { get; }

        public RsDataDeclaration[] FindDataDeclarationsByType(Type type)
        {
            return Children.OfType<RsDataDeclaration>().Where(type.IsInstanceOfType).ToArray();
        }

        public RsDataDeclaration FindFirstDataDeclarationByType(Type type)
        {
            return FindDataDeclarationsByType(type).FirstOrDefault();
        }

        /// <summary>
        /// The declaration of that name as seen from a module: one local to the module first,
        /// then a global one. Names match without regard to case.
        /// </summary>
        public RsDataDeclaration FindDataDeclarationFromModuleScope(string name, string moduleName)
        {
            var named = Children.OfType<RsDataDeclaration>()
                .Where(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
            return named.FirstOrDefault(d => d.Local && d.ModuleName == moduleName)
                ?? named.FirstOrDefault(d => !d.Local);
        }

        public RsTarget[] FindTargetsByWorkObject(RsWorkObject wobj)
        {
            return Children.OfType<RsTarget>().Where(t => t.WorkObject == wobj).ToArray();
        }

        public RsTarget FindFirstTargetByWorkObject(RsWorkObject wobj)
        {
            return FindTargetsByWorkObject(wobj).FirstOrDefault();
        }
    }

    public class RsDataDeclaration : ProjectObject
    {
        public string ModuleName { get; set; }
        /// <summary>True for a declaration seen only inside its own module.</summary>
        public bool Local { get; set; }
        public string DisplayName => Name;
    }

    [DisplayName("Workobject")]
    public class RsWorkObject : RsDataDeclaration, IAttachableChild
    {
    }

    [DisplayName("JointTarget")]
    public class RsJointTarget : RsDataDeclaration
    {
    }

    [DisplayName("Target")]
    public class RsRobTarget : RsDataDeclaration
    {
    }

    [DisplayName("tool")]
    public class RsToolData : RsDataDeclaration
    {
    }

    public class RsTarget : ProjectObject
    {
        public RsWorkObject WorkObject { get; set; }
        public string DisplayName => Name;
    }

    [DisplayName("Path")]
    public class RsPathProcedure : ProjectObject
    {
        public RsPathProcedure()
        {
            Instructions = new ChildCollection<RsInstruction>(this);
        }

        public string ModuleName { get; set; }
        public string DisplayName => Name;
        public ChildCollection<RsInstruction> Instructions { get; }
    }

    public class RsInstruction : ProjectObject
    {
    }

    /// <summary>
    /// A move instruction; an argument it does not have is null.
    /// </summary>
    public class RsMoveInstruction : RsInstruction
    {
        public RsInstructionArgument To { get; set; }
        public RsInstructionArgument Cir { get; set; }
        public RsInstructionArgument ToJointPos { get; set; }
        public RsInstructionArgument Via { get; set; }
        public RsInstructionArgument Tool { get; set; }
        public RsInstructionArgument WObj { get; set; }

        public RsInstructionArgument GetToPointArgument() => To;
        public RsInstructionArgument GetCirPointArgument() => Cir;
        public RsInstructionArgument GetToJointPosArgument() => ToJointPos;
        public RsInstructionArgument GetViaPointArgument() => Via;
        public RsInstructionArgument GetToolArgument() => Tool;
        public RsInstructionArgument GetWObjArgument() => WObj;
    }

    public class RsInstructionArgument
    {
        public string Value { get; set; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// A call of a path procedure; its Name is the called path's name.
    /// </summary>
    public class RsPathCallInstruction : RsInstruction
    {
    }
}
