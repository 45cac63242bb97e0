/*
 * Builds small station trees and checks the children that each special tree node reports. Names
 * turns children into their ToString text, so most expectations are plain names. The generic Add
 * creates a named object and appends it to the parent's Children. The tests cover natural
 * ordering, with 2 before 10, hidden and unnamed items left out, joint targets nested under the
 * targets node, and reference nodes kept across Sync. They also cover collision groups that take
 * dropped objects and deletes.
 */
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.SpecialNodes;
using Xunit;

namespace ValleTia.Tests
{
    public class SpecialNodesTests
    {
        /// <summary>
        /// A node object without its own text shows as its full type name, as the expected targets
        /// entry in the first test relies on.
        /// </summary>
        static string[] Names(object[] children) => children.Select(c => c.ToString()).ToArray();

        static T Add<T>(ProjectObject parent, string name) where T : ProjectObject, new()
        {
            var po = new T { Name = name };
            parent.Children.Add(po);
            return po;
        }

        [Fact]
        public void TaskNodesListTheirChildrenInNaturalOrder()
        {
            var station = new Station();
            RsTask task = Add<RsTask>(Add<RsIrc5Controller>(station, "ctrl"), "T_ROB1");
            var wobj2 = Add<RsWorkObject>(task, "wobj2");
            Add<RsWorkObject>(task, "wobj10");
            Add<RsJointTarget>(task, "jt10");
            Add<RsJointTarget>(task, "jt2");
            Add<RsToolData>(task, "tool10");
            Add<RsToolData>(task, "tool2");
            task.PathProcedures.Add(new RsPathProcedure { Name = "Path10" });
            task.PathProcedures.Add(new RsPathProcedure { Name = "Path2" });
            // p10 and p2 use wobj2 and p1 uses none, so only p2 and p10 are expected under the
            // wobj2 frame node.
            Add<RsTarget>(task, "p10").WorkObject = wobj2;
            Add<RsTarget>(task, "p2").WorkObject = wobj2;
            Add<RsTarget>(task, "p1");

            var targets = new SpecialNodeTargets(task);
            var nodes = new SpecialNodeBase[]
            {
                new SpecialNodeDefaultElements(station), new SpecialNodeDataDeclarations(task),
                new SpecialNodePaths(task), targets, new SpecialNodeJointTargets(targets),
                new SpecialNodeWobjObjectFrame(wobj2),
            };

            // Per node, in order: the default elements show the task, the data declarations only
            // the tool data, and the paths sorted naturally. The targets node lists its work
            // objects and then one joint-targets node, followed by the joint targets and the
            // targets of wobj2.
            Assert.Equal(new[]
            {
                "T_ROB1", "tool2 tool10", "Path2 Path10", "wobj2 wobj10 " + typeof(SpecialNodeJointTargets), "jt2 jt10", "p2 p10",
            }, nodes.Select(n => string.Join(" ", Names(n.GetNodeChildren()))));
            Assert.All(nodes, n => Assert.True(n.HasNodeChildren()));
        }

        [Fact]
        public void TargetsNodeAndLooseWorkObjectReportChildrenTruly()
        {
            var station = new Station();
            RsTask task = Add<RsTask>(station, "T_ROB1");
            Add<RsJointTarget>(task, "jt1");
            var targets = new SpecialNodeTargets(task);
            var loose = new SpecialNodeWobjObjectFrame(Add<RsWorkObject>(station, "wobj1"));

            // A joint target alone makes it expandable, through its joint target node.
            Assert.True(targets.HasNodeChildren());
            // The task has no work objects, so the joint-targets node is the only child of the
            // targets node.
            var jointTargets = Assert.IsType<SpecialNodeJointTargets>(Assert.Single(targets.GetNodeChildren()));
            Assert.Equal(new[] { "jt1" }, Names(jointTargets.GetNodeChildren()));
            // wobj1 sits under the station with no target using it, so its frame node has no
            // children, and HasNodeChildren is expected to agree.
            Assert.False(loose.HasNodeChildren());
            Assert.Empty(loose.GetNodeChildren());
        }

        [Fact]
        public void LinksLeavesHiddenLinksOut()
        {
            var mech = new Mechanism();
            mech.GraphicComponents.Add(new GraphicComponent { Name = "Link1" });
            // Link2 has UIVisible false, so it is left out, and the other links keep their order.
            mech.GraphicComponents.Add(new GraphicComponent { Name = "Link2", UIVisible = false });
            mech.GraphicComponents.Add(new GraphicComponent { Name = "Link3" });

            Assert.Equal(new[] { "Link1", "Link3" }, Names(new SpecialNodeLinks(mech).GetNodeChildren()));
        }

        [Theory]
        [InlineData(MechanismType.Tool, "tool0")]
        [InlineData(MechanismType.Robot, "flange")]
        public void ModelFramesListsToolDataOrFlangeFramesThenVisibleNamedFrames(MechanismType type, string first)
        {
            // A tool mechanism is expected to show its tool data frame tool0 first and a robot its
            // flange frame; then come only those mechanism frames that are visible and have a
            // non-empty name.
            var mech = new Mechanism { MechanismType = type };
            Add<Frame>(Add<ToolDataInfo>(mech, "td"), "tool0");
            Add<Frame>(Add<Flange>(mech, "fl"), "flange");
            mech.Frames.Add(new Frame { Name = "hidden", UIVisible = false });
            mech.Frames.Add(new Frame { Name = "" });
            mech.Frames.Add(new Frame { Name = "f1" });

            Assert.Equal(new[] { first, "f1" }, Names(new SpecialNodeModelFrames(mech).GetNodeChildren()));
        }

        [Fact]
        public void ConveyorConnectionsComeInLayoutOrder()
        {
            var cnv = new Conveyor();
            // c2 is added before c1; the node is expected to keep the layout order and not sort by
            // name.
            cnv.Layout.ConveyorConnections.Add(new ConveyorConnection { Name = "c2" });
            cnv.Layout.ConveyorConnections.Add(new ConveyorConnection { Name = "c1" });
            var node = new SpecialNodeCnvConnections(cnv);

            Assert.True(node.HasNodeChildren());
            Assert.Equal(new[] { "c2", "c1" }, Names(node.GetNodeChildren()));
        }

        [Fact]
        public void AttachmentNodesAreReferenceNodesKeptWhileTheirChildStays()
        {
            var mech = new Mechanism();
            GraphicComponent a = new Part(), b = new Part();
            // The collection makes a node of the given type for each object passed to Sync.
            var nodes = new ReferenceNodeCollection(typeof(SpecialNodeAttachment));

            nodes.Sync(mech, new object[] { a, b });
            SpecialNodeReference nodeB = nodes.ToArray()[1];
            // The second Sync drops a and keeps b; the node for b must stay the same instance and
            // not be rebuilt.
            nodes.Sync(mech, new object[] { b });

            Assert.Same(nodeB, Assert.Single(nodes.ToArray()));
            Assert.IsType<SpecialNodeAttachment>(nodeB);
            Assert.Same(mech, nodeB.Parent);
            Assert.Same(b, nodeB.ReferencedObject);
            Assert.False(nodeB.HasNodeChildren());
            // An attachment reference node has no children and refuses drops.
            Assert.False(nodeB.CanDrop(new object[] { a }, false));
        }

        // group 0 is the first group of the set, 1 the second
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void CollisionGroupNodeListsTakesDropsAndRemovesItsObjects(int group)
        {
            var station = new Station();
            var cs = new CollisionSet();
            Part a = new Part { Name = "a" }, b = new Part { Name = "b" }, other = new Part { Name = "o" };
            Part added = new Part { Name = "n" };
            foreach (Part p in new[] { a, b, other, added })
                station.GraphicComponents.Add(p);
            // members is the group under test; other goes into the opposite group so that dropping
            // it can be checked.
            CollisionObjectCollection members = group == 0 ? cs.FirstGroup : cs.SecondGroup;
            (group == 0 ? cs.SecondGroup : cs.FirstGroup).Add(other);
            members.Add(a);
            members.Add(b);
            var node = new SpecialNodeCollisionObjects(cs, group);

            Assert.True(node.HasNodeChildren());
            object[] before = node.GetNodeChildren();
            Assert.Equal(new object[] { a, b }, before.Cast<SpecialNodeReference>().Select(n => n.ReferencedObject));
            Assert.False(node.CanDrop(new object[] { new Frame() }, false));
            // A drop that includes a, already a member, is refused as a whole, while other from
            // the opposite group together with the new part n is accepted.
            Assert.False(node.CanDrop(new object[] { other, a }, false));
            Assert.True(node.CanDrop(new object[] { other, added }, false));

            Assert.True(node.DropObjects(new object[] { added }, false));
            object[] after = node.GetNodeChildren();
            Assert.Equal(3, after.Length);
            // The existing child nodes must be the same instances after the drop; only one node is
            // added, for n.
            Assert.Same(before[0], after[0]);
            Assert.Same(before[1], after[1]);

            var child = (SpecialNodeCollisionObject)after[0];
            Assert.True(child.CanDelete());
            // Deleting the node for a removes a from the group only; a stays in the station.
            child.Delete();
            Assert.Equal(new[] { b, added }, members);
            Assert.Same(station, a.Parent);
        }
    }
}
