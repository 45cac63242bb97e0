/*
 * Checks the naming rules of NamingManager and how its renames spread, using small task trees
 * built by hand. Scope puts its children under a new RsTask through Add, which inserts each child
 * through a ChildCollection over the owner. M adds to a path a move instruction whose arguments
 * are all optional. V turns an instruction back into its argument values and appends "-" to
 * disabled ones, so a single string compares every argument at once. The unique-name tests set a
 * fresh Station as the active project, because the counters they exercise are expected to restart
 * with a new project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;
using Xunit;
using static ValleTia.StationLogic.NamingManager;

namespace ValleTia.Tests
{
    public class NamingManagerTests
    {
        [DisplayName("Thing")]
        class Thing : RsDataDeclaration { }

        /// <summary>
        /// Unlike Thing, this class has no DisplayName attribute, and GetUniqueNameForType is
        /// expected to throw ArgumentException for it.
        /// </summary>
        class NoName : RsDataDeclaration { }

        /// <summary>
        /// Internal so that StationServicesTests can reuse it through its using static import.
        /// </summary>
        internal static T Add<T>(ProjectObject owner, T child) where T : ProjectObject
        {
            new ChildCollection<T>(owner).Add(child);
            return child;
        }

        static RsTask Scope(params ProjectObject[] children)
        {
            var task = new RsTask();
            foreach (ProjectObject child in children)
                Add(task, child);
            return task;
        }

        /// <summary>
        /// A null value gives no argument at all, so M leaves that slot empty and V skips it.
        /// </summary>
        static RsInstructionArgument A(string value) => value == null ? null : new RsInstructionArgument { Value = value };

        static RsMoveInstruction M(ProjectObject path, string to, string cir = null, string jt = null, string via = null, string tool = null, string wobj = null) =>
            Add(path, new RsMoveInstruction { To = A(to), Cir = A(cir), ToJointPos = A(jt), Via = A(via), Tool = A(tool), WObj = A(wobj) });

        static string V(RsMoveInstruction m) =>
            string.Join(" ", new[] { m.To, m.Cir, m.ToJointPos, m.Via, m.Tool, m.WObj }.Where(a => a != null).Select(a => a.Value + (a.Enabled ? "" : "-")));

        /// <summary>
        /// Letters, a digit, an underscore and a dot inside the name pass; a hyphen fails, and so
        /// do a leading underscore and a trailing dot.
        /// </summary>
        [Theory]
        [InlineData("Station_1.a", true)]
        [InlineData("bad-name", false)]
        [InlineData("_name", false)]
        [InlineData("name.", false)]
        public void IsValidSystemNameChecksCharactersAndEnds(string name, bool valid)
        {
            Assert.Equal(valid, NamingManager.IsValidSystemName(name));
        }

        [Fact]
        public void IsValidSystemNameRefusesMoreThan260Characters()
        {
            // 261 characters is one more than the 260 allowed.
            Assert.False(NamingManager.IsValidSystemName(new string('a', 261)));
        }

        [Fact]
        public void UniqueNameFromBaseName()
        {
            Project.ActiveProject = new Station();
            var scope = Scope(new RsRobTarget { Name = "p" }, new RsRobTarget { Name = "p_2" }, new RsToolData { Name = "t" });
            Assert.Equal("t", GetUniqueNameFromBaseName("t", typeof(RsRobTarget), scope));
            // p and p_2 are taken among robtargets, so p_3 is expected; the tool data named t does
            // not count against a robtarget request, so t comes back unchanged.
            Assert.Equal("p_3", GetUniqueNameFromBaseName("p", typeof(RsRobTarget), scope));
            // Even with an empty scope the result is p_4 and not p, so a suffix already handed out
            // is expected not to come back.
            Assert.Equal("p_4", GetUniqueNameFromBaseName("p", typeof(RsRobTarget), Scope()));
        }

        [Fact]
        public void UniqueNameForTypeAndUndo()
        {
            Project.ActiveProject = new Station();
            var scope = Scope(new Thing { Name = "Thing_1" });
            Func<string> next = () => GetUniqueNameForType(typeof(Thing), scope);
            Assert.Equal("Thing_2", next());
            // One undo lets Thing_2 be handed out again; three more undos, more than were handed
            // out, bring the next name down to Thing_1.
            UndoGetUniqueNameForType(typeof(Thing));
            Assert.Equal("Thing_2", next());
            for (int i = 0; i < 3; i++)
                UndoGetUniqueNameForType(typeof(Thing));
            Assert.Equal("Thing_1", next());
            // A new active project is expected to reset the counter, so Thing_1 comes first again.
            Project.ActiveProject = new Station();
            Assert.Equal("Thing_1", GetUniqueNameForType(typeof(Thing), Scope()));
            Assert.Throws<ArgumentException>(() => GetUniqueNameForType(typeof(NoName), scope));
        }

        [Fact]
        public void RenamesChangeOnlyArgumentsThatResolveToTheObject()
        {
            var p = new RsRobTarget { Name = "p" };
            var j = new RsJointTarget { Name = "j" };
            var t = new RsToolData { Name = "t" };
            var w = new RsWorkObject { Name = "w" };
            var task = Scope(p, j, t, w, new RsRobTarget { Name = "p", Local = true, ModuleName = "B" });
            var a = Add(task, new RsPathProcedure { ModuleName = "A" });
            var m = new[] { M(a, "P", tool: "t", wobj: "w"), M(a, "q", "p", via: "p", tool: "u", wobj: "v"), M(a, null, jt: "j"),
                M(a, null, jt: "k", via: "J"), M(Add(task, new RsPathProcedure { ModuleName = "B" }), "p") };
            UpdateAllMoveInstructions(p, "p9");
            UpdateAllMoveInstructions(j, "j9");
            UpdateAllMoveInstructions(t, "t9");
            UpdateAllMoveInstructions(w, "w9");
            // "P" matches p regardless of case, and Cir and Via naming p are renamed too; q, u, v
            // and k name nothing and stay. Via "J" goes to j9. In module B's path, p stays,
            // because there it refers to the Local p of module B.
            Assert.Equal(new[] { "p9 t9 w9", "q p9 p9 u v", "j9", "k j9", "p" }, m.Select(V));
        }

        [Fact]
        public void DictionaryRenameMatchesLowerCaseNames()
        {
            var task = Scope();
            var path = Add(task, new RsPathProcedure());
            var m = new[] { M(path, "P1", "c1", via: "v1"), M(path, null, jt: "J1") };
            // Keys are expected in lower case: p1, c1 and j1 match their mixed-case arguments, but
            // the key "V1" matches nothing, so Via v1 stays.
            UpdateAllMoveInstructions(task, new Dictionary<string, string> { { "p1", "p2" }, { "c1", "c2" }, { "V1", "v2" }, { "j1", "j2" } });
            Assert.Equal(new[] { "p2 c2 v1", "j2" }, m.Select(V));
        }

        [Fact]
        public void WobjChangeOnlyWherePassiveOrStillTheOldOne()
        {
            var p = new RsRobTarget { Name = "p" };
            var task = Scope(p, new RsRobTarget { Name = "q" });
            var path = Add(task, new RsPathProcedure());
            var m = new[] { M(path, "p", wobj: "WOLD"), M(path, "p", wobj: "x"), M(path, "p", wobj: "x"), M(path, "q", wobj: "wold") };
            m[1].WObj.Enabled = false;
            var undo = Project.UndoContext;
            // Ending any open step first lets the later assert show that the call leaves no undo
            // step open when it started with none.
            undo.EndUndoStep();
            UpdateAllMoveInstructionsWobjChanged(task, p, "wold", "wnew");
            // m[0] has the old wobj in other case and is renamed; m[1] has a disabled wobj and is
            // set and comes out enabled (no "-"); m[2] keeps its active x; m[3] uses target q, so
            // its wold stays.
            Assert.Equal(new[] { "p wnew", "p wnew", "p x", "q wold" }, m.Select(V));
            Assert.False(undo.IsInUndoStep);
            undo.AppendToUndoStep("caller");
            UpdateAllMoveInstructionsWobjChanged(task, p, "wnew", "w2");
            // When the caller already has a step open, the call is expected to leave that step
            // open.
            Assert.True(undo.IsInUndoStep);
            undo.EndUndoStep();
        }

        [Fact]
        public void PathCallsAreRenamedIgnoringCase()
        {
            var task = Scope();
            var sub = Add(task, new RsPathProcedure { Name = "Sub" });
            var calls = new[] { Add(sub, new RsPathCallInstruction { Name = "SUB" }), Add(sub, new RsPathCallInstruction { Name = "x" }),
                Add(Add(task, new RsPathProcedure()), new RsPathCallInstruction { Name = "sub" }) };
            // The call names SUB and sub match Sub regardless of case, in its own path and in
            // another; x is untouched.
            UpdateAllPathCalls(sub, "Sub2");
            Assert.Equal(new[] { "Sub2", "x", "Sub2" }, calls.Select(c => c.Name));
        }
    }
}
