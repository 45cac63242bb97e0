/*
 * Checks the ObjectServices queries on library, mechanism and geometry ancestry, and the work
 * object menu built by WorkObjectServices. It reuses Add from NamingManagerTests to parent
 * objects. Show writes a command group as text, marking headers with "#" and selected entries with
 * "*".
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;
using Xunit;
using static ValleTia.StationLogic.ObjectServices;
using static ValleTia.Tests.NamingManagerTests;

namespace ValleTia.Tests
{
    public class StationServicesTests
    {
        [Fact]
        public void LibraryAndMechanismAncestorsAndGeometry()
        {
            var root = new GraphicComponentGroup { Library = new GraphicComponentLibrary() };
            Part child = Add(root, new Part());
            // The library root itself is not a library child, but it does count as library or
            // child.
            Assert.False(IsLibraryChild(root));
            Assert.True(IsLibraryOrChild(root));
            Assert.True(IsLibraryChild(child) && IsLibraryOrChild(child));
            var mechanism = new Mechanism();
            Assert.True(IsMechanismChild(Add(mechanism, new Part())));
            // Only a part placed directly in a mechanism counts; one nested in a group inside it
            // does not.
            Assert.False(IsMechanismChild(Add(Add(mechanism, new GraphicComponentGroup()), new Part())));
            Assert.False(HasGeometry(root));
            // HasGeometry on root is expected to find a part two levels down.
            Add(Add(root, new GraphicComponentGroup()), new Part()).HasGeometry = true;
            Assert.True(HasGeometry(root));
        }

        static string Show(Func<RsWorkObject, bool> filter, Func<RsWorkObject, bool> selected = null)
        {
            var e = new DisplayCommandGroupEventArgs("g");
            WorkObjectServices.DisplayWorkObjectCommandGroup(e, filter, selected);
            return string.Join(" ", e.Entries.Select(x => (x.IsHeader ? "#" : "") + x.Text + (x.Selected ? "*" : "")));
        }

        [Fact]
        public void WorkObjectGroupHeaderPerTaskWithMatches()
        {
            var station = new Station();
            Project.ActiveProject = station;
            var controller = Add(station, new RsIrc5Controller { Name = "C" });
            var task = Add(controller, new RsTask { Name = "T1" });
            foreach (string name in new[] { "wobj0", "w1", "w2" })
                Add(task, new RsWorkObject { Name = name });
            // The second, unnamed task holds only a wobj0, which the filter rejects, so no header
            // is expected for it.
            Add(Add(controller, new RsTask()), new RsWorkObject { Name = "wobj0" });
            Assert.Equal("#C/T1 w1 w2*", Show(w => w.Name != "wobj0", w => w.Name == "w2"));
            Project.ActiveProject = null;
            // Without an active project, no entries are expected.
            Assert.Equal("", Show(w => true));
        }
    }
}
