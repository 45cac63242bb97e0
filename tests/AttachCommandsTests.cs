/*
 * Tests the add-in's attach and detach commands through the host's command bar events. Each test
 * gets fresh fields, because xUnit builds a new instance per test, and a station wired from them:
 * a controller holding task T_ROB1 and a mechanical unit, a robot on that task, parts, a table
 * group holding Box, a frame, and a conveyor linked to the unit. The constructor makes that
 * station the active project and clears the static selection. Each test then selects objects,
 * raises display, execute, track or update events, and checks the listed entries, the station's
 * attachments or the highlight flags.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.AttachmentManager;
using Xunit;

namespace ValleTia.Tests
{
    public class AttachCommandsTests
    {
        /// <summary>
        /// Six group ids checked alike for ordinary targets; Split() with no arguments splits on
        /// whitespace. The work object group is kept apart in Wobj because its menu has sections.
        /// </summary>
        static readonly string[] Generic = "AttachMechGroup AttachPartGroup AttachGCGGroup AttachMiscGroup AttachSCGroup AttachLightGroup".Split();
        const string Wobj = "AttachWorkobjectGroup";
        /// <summary>
        /// Static, so it outlives the per-test instances and the add-in starts only once in the
        /// run.
        /// </summary>
        static bool s_started;

        Station station = new Station { Name = "Cell" };
        RsTask task = new RsTask { Name = "T_ROB1" };
        Mechanism robot = new Mechanism { Name = "IRB" };
        Part gripper = new Part { Name = "Gripper" }, box = new Part { Name = "Box" };
        GraphicComponentGroup table = new GraphicComponentGroup { Name = "Table" };
        Frame frame = new Frame { Name = "Frame1" };
        RsWorkObject wobj = new RsWorkObject { Name = "wobj1" };
        /// <summary>
        /// Its connection goes into the conveyor's layout below; the work object menu shows the
        /// conveyor's section only while this link exists (see StationHeaderOnlyWhenBothShow).
        /// </summary>
        MechanicalUnit unit = new MechanicalUnit { ConveyorConnection = new ConveyorConnection() };

        public AttachCommandsTests()
        {
            // The host's controls, and the add-in started once (each start subscribes).
            if (!s_started)
            {
                foreach (string id in Generic.Append(Wobj))
                    new CommandBarButtonGroup(id);
                new CommandBarButton("DetachObject");
                AddIn.AddinMain();
                s_started = true;
            }
            var controller = new RsIrc5Controller();
            var cnv = new Conveyor { Name = "Cnv" };
            var source = new ConveyorObjectSource();
            // Box is not added here, so it is only a descendant, through the table.
            foreach (ProjectObject po in new ProjectObject[] { controller, robot, gripper, table, frame, cnv })
                station.Children.Add(po);
            controller.Children.Add(task);
            controller.Children.Add(unit);
            task.Children.Add(wobj);
            // The robot shares the task, so its entry reads "IRB T_ROB1": the robot's name, then
            // its task's name.
            robot.Task = unit.Task = task;
            table.Children.Add(box);
            cnv.Children.Add(source);
            cnv.Layout.ConveyorConnections.Add(unit.ConveyorConnection);
            // A pitch of 0.5 metres is listed as "Crate [500 mm]".
            source.ConveyorObjectPrototypes.Add(new ConveyorObjectPrototype { GraphicComponent = new Part { Name = "Crate" }, ConveyorObject = new ConveyorObject(), Pitch = 0.5 });
            Project.ActiveProject = station;
            // Calling Select with no arguments leaves the static selection empty, so no test
            // inherits another's selection.
            Select();
        }

        static void Select(params object[] objects)
        {
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.AddRange(objects);
        }

        static CommandBarButtonGroup Group(string id) => (CommandBarButtonGroup)CommandBarControl.FromID(id);

        static string[] Show(string id, params object[] objects)
        {
            Select(objects);
            // Headers get a "#" prefix so the expected arrays can tell them apart from targets.
            return Group(id).RaiseDisplayCommandGroup().Entries.Select(e => e.IsHeader ? "#" + e.Text : e.Text).ToArray();
        }

        /// <summary>
        /// Adds the attachment straight to the station, without going through the add-in's
        /// commands.
        /// </summary>
        void Attach(ProjectObject child, ProjectObject parent) =>
            station.Attachments.Add(new Attachment { AttachmentChild = child, AttachmentParent = parent });

        [Fact]
        public void AttachMenusListSortedTargets()
        {
            foreach (string id in Generic)
            {
                // With Gripper selected, the list holds the other components in text order; the
                // controller, task and conveyor are not listed. Selecting Box as well drops Box
                // from the list.
                Assert.Equal(new[] { "Box", "Frame1", "IRB T_ROB1", "Table" }, Show(id, gripper));
                Assert.Equal(new[] { "Frame1", "IRB T_ROB1", "Table" }, Show(id, gripper, box));
            }
        }

        [Fact]
        public void WorkObjectMenuShowsPrototypesUnderConveyor()
        {
            // Work object wobj1 gets a station section, which includes Gripper because it is not
            // selected, and a conveyor section; Frame1 is not in it. Renamed to wobj0, the menu is
            // empty.
            Assert.Equal(new[] { "#Cell", "Box", "Gripper", "IRB T_ROB1", "Table", "#Cnv", "Crate [500 mm]" }, Show(Wobj, wobj));
            wobj.Name = "wobj0";
            Assert.Empty(Show(Wobj, wobj));
        }

        [Fact]
        public void StationHeaderOnlyWhenBothShow()
        {
            // Iterates over a copy, because removing from the collection while enumerating it
            // would throw.
            foreach (GraphicComponent gc in station.GraphicComponents.ToArray())
                station.GraphicComponents.Remove(gc);
            // With no components left, the station header goes too.
            Assert.Equal(new[] { "#Cnv", "Crate [500 mm]" }, Show(Wobj, wobj));

            station.GraphicComponents.Add(gripper);
            unit.ConveyorConnection = null;
            // Only the station section shows now, so it has no header.
            Assert.Equal(new[] { "Gripper" }, Show(Wobj, wobj));
        }

        [Fact]
        public void PickAttachesEverySelectedObject()
        {
            Select(gripper, box);
            // For Gripper and Box the entries are Frame1, IRB T_ROB1, Table, so index 1 is the
            // robot; both get attached to it, in selection order.
            Group(Generic[1]).RaiseExecuteCommand(Group(Generic[1]).RaiseDisplayCommandGroup().Entries[1].Tag);
            Assert.Equal(new[] { "Gripper>IRB", "Box>IRB" }, station.Attachments.Select(a => a.AttachmentChild + ">" + a.AttachmentParent));

            Select(wobj);
            Group(Wobj).RaiseExecuteCommand(Group(Wobj).RaiseDisplayCommandGroup().Entries.Last().Tag);
            // The last entry is the Crate prototype, and the prototype itself, not its part,
            // becomes the parent.
            Assert.IsType<ConveyorObjectPrototype>(station.Attachments.Last().AttachmentParent);
        }

        [Fact]
        public void DetachOnlyWhileAllSelectedAreAttached()
        {
            var detach = CommandBarButton.FromID("DetachObject");
            Attach(gripper, robot);
            // The constructor cleared the selection, so with nothing selected Detach stays
            // disabled.
            Assert.False(detach.RaiseUpdateCommandUI());
            Select(gripper, box);
            Assert.False(detach.RaiseUpdateCommandUI());
            Attach(box, robot);
            // Enabled only once every selected object is attached; executing removes both
            // attachments.
            Assert.True(detach.RaiseUpdateCommandUI());
            detach.RaiseExecuteCommand();
            Assert.Empty(station.Attachments);
        }

        [Fact]
        public void HoverHighlightsTargetUntilTimerClearsIt()
        {
            // Commands come on the host's UI thread: one that has a message queue for the timer.
            Application.DoEvents();
            // Hovering a new entry moves the highlight and clears the previous one.
            Group(Generic[0]).RaiseTrackCommandBarControl(table);
            Assert.True(table.IsHighlighted);
            Group(Generic[0]).RaiseTrackCommandBarControl(frame);
            Assert.False(table.IsHighlighted);
            Assert.True(frame.IsHighlighted);

            // Pumps messages for up to 1.3 s so the timer can tick. The highlight must clear after
            // more than 0.9 s, so the timer fires about a second after the last hover.
            DateTime start = DateTime.Now;
            while (DateTime.Now < start.AddSeconds(1.3) && frame.IsHighlighted)
                Application.DoEvents();
            Assert.False(frame.IsHighlighted);
            Assert.True(DateTime.Now - start > TimeSpan.FromSeconds(0.9));
        }

        [Fact]
        public void NoItemsForAttachedToolFrameLightOrMixed()
        {
            // A serial device mechanism counts as a tool: its frame gets no entries, and neither
            // do an attached Gripper, a Direct or Point light, or a mixed selection of a part and
            // a frame; a Spot light does get entries.
            var tool = new Mechanism { MechanismType = MechanismType.SerialDevice };
            var toolFrame = new Frame();
            tool.Frames.Add(toolFrame);
            station.GraphicComponents.Add(tool);
            var light = new Light { Type = LightType.Spot };
            station.Children.Add(light);
            Attach(gripper, robot);

            Assert.Empty(Show(Generic[0], gripper));
            Assert.Empty(Show(Generic[0], toolFrame));
            Assert.NotEmpty(Show(Generic[0], frame));
            Assert.NotEmpty(Show(Generic[5], light));
            light.Type = LightType.Direct;
            Assert.Empty(Show(Generic[5], light));
            light.Type = LightType.Point;
            Assert.Empty(Show(Generic[5], light));
            Assert.Empty(Show(Generic[0], box, frame));
        }

        [Fact]
        public void CanAttachRefusesSelfAndCycles()
        {
            Assert.False(AttachHandler.CanAttach(gripper, gripper));
            Attach(gripper, robot);
            Attach(robot, table);
            // With Gripper on IRB and IRB on Table, the table may not go under IRB or Gripper,
            // since that would close a loop; Box is left out too, which leaves only Frame1.
            Assert.Equal(new[] { "Frame1" }, Show(Generic[0], table));
        }
    }
}
