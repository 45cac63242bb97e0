/*
 * Builds a small in-memory station, starts the add-in, and then acts as the host by raising menu
 * and button events on the registered command controls. After each action it prints what the
 * add-in showed and the station's attachments. The station must be active and the command controls
 * made before AddinMain runs. The gripper is selected before any menu is opened.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Example
{
    /// <summary>
    /// Does the host's part: makes a small station, starts the add-in, then opens two attach
    /// menus, picks an item and presses Detach.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // A robot in a task under a controller, a gripper, a table holding a box, a frame, a
            // work object, and a conveyor connected through a mechanical unit of the task.
            var station = new Station { Name = "Cell" };
            var controller = new RsIrc5Controller { Name = "Controller1" };
            var task = new RsTask { Name = "T_ROB1" };
            station.Children.Add(controller);
            controller.Children.Add(task);
            task.Children.Add(new RsWorkObject { Name = "wobj1" });
            station.GraphicComponents.Add(new Mechanism { Name = "IRB", MechanismType = MechanismType.Robot, Task = task });
            var gripper = new Part { Name = "Gripper" };
            station.GraphicComponents.Add(gripper);
            var table = new GraphicComponentGroup { Name = "Table" };
            table.GraphicComponents.Add(new Part { Name = "Box" });
            station.GraphicComponents.Add(table);
            station.Children.Add(new Frame { Name = "Frame1" });

            var conveyor = new Conveyor { Name = "Conveyor" };
            var source = new ConveyorObjectSource { Name = "Source" };
            conveyor.Children.Add(source);
            source.ConveyorObjectPrototypes.Add(new ConveyorObjectPrototype { Name = "Prototype", GraphicComponent = new Part { Name = "Crate" }, ConveyorObject = new ConveyorObject(), Pitch = 0.5 });
            var connection = new ConveyorConnection { Name = "Connection" };
            conveyor.Layout.ConveyorConnections.Add(connection);
            station.Children.Add(conveyor);
            // The conveyor's unit goes under the controller, which is the task's parent, because
            // FindMechanicalUnitsByTask looks only among the children of task.Parent for a unit
            // with a matching Task.
            controller.Children.Add(new MechanicalUnit { Name = "CNV1", Task = task, ConveyorConnection = connection });
            Project.ActiveProject = station;

            // The host's command controls, then the add-in's start.
            foreach (string id in new[] { "AttachMechGroup", "AttachPartGroup", "AttachGCGGroup", "AttachWorkobjectGroup", "AttachMiscGroup", "AttachSCGroup", "AttachLightGroup" })
                new CommandBarButtonGroup(id);
            // All command controls are made before AddinMain because FromID finds only controls
            // already constructed, so a lookup during start would get null for one made later.
            var detach = new CommandBarButton("DetachObject");
            AddIn.AddinMain();

            Selection.SelectedObjects.Add(gripper);
            Console.WriteLine("Selected: " + gripper);
            foreach (string id in new[] { "AttachMechGroup", "AttachPartGroup" })
            {
                Console.WriteLine(id + ":");
                foreach (CommandGroupEntry entry in Group(id).RaiseDisplayCommandGroup().Entries)
                    Console.WriteLine(entry.IsHeader ? "  [" + entry.Text + "]" : "  " + entry.Text);
            }

            // First throws InvalidOperationException if the menu lists no item tagged with a
            // Mechanism, so this line relies on the robot appearing in AttachMechGroup.
            CommandGroupEntry pick = Group("AttachMechGroup").RaiseDisplayCommandGroup().Entries.First(e => e.Tag is Mechanism);
            Console.WriteLine("Picked: " + pick.Text);
            Group("AttachMechGroup").RaiseExecuteCommand(pick.Tag);
            PrintAttachments(station);

            // Prints false unless some UpdateCommandUI handler set Enabled; the press on the next
            // line happens either way, because RaiseExecuteCommand does not consult Enabled.
            Console.WriteLine("Detach enabled: " + detach.RaiseUpdateCommandUI());
            detach.RaiseExecuteCommand();
            Console.WriteLine("Pressed Detach");
            PrintAttachments(station);
        }

        static CommandBarButtonGroup Group(string id)
        {
            // The cast throws if the id belongs to a plain button, and an unregistered id gives
            // null, which then fails at the caller's Raise call.
            return (CommandBarButtonGroup)CommandBarControl.FromID(id);
        }

        static void PrintAttachments(Station station)
        {
            Console.WriteLine("Attachments:");
            if (station.Attachments.Count == 0)
                Console.WriteLine("  (none)");
            foreach (Attachment att in station.Attachments)
                Console.WriteLine("  " + att.AttachmentChild + " -> " + att.AttachmentParent);
        }
    }
}
