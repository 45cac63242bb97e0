/*
 * Checks how StateTreeNode writes saved object states to XML. Item builds the two-level shape used
 * here: an object node over an item node whose text names the property, signal or attachment to
 * write. Write runs WriteStandardValue on that item into a fresh Object element. InGerman runs an
 * action under de-DE, where the decimal separator is a comma, so expected dots and plain numbers
 * show that values are written independent of culture.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using ValleTia.StationLogic;
using Xunit;

namespace ValleTia.Tests
{
    public class StateTreeNodeTests
    {
        // An object node over obj with one item node below it, as the program builds the tree.
        static StateTreeNode Item(ProjectObject obj, ObjectStates states, string text)
        {
            // The object node holds the ProjectObject; the item node holds only the state flags
            // and the text.
            var objNode = new StateTreeNode(obj, obj.Name, "SmartComponent", true);
            var item = new StateTreeNode(states, text, "Property", true);
            objNode.Children.Add(item);
            return item;
        }

        static XElement Write(ProjectObject obj, ObjectStates states, string text)
        {
            var elem = new XElement("Object");
            Item(obj, states, text).WriteStandardValue(elem);
            return elem;
        }

        static async Task InGerman(Func<Task> action)
        {
            // The culture is restored in finally, so a failing assert cannot leave later tests
            // running in German.
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { await action(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public async Task ItemNodeWritesOneElementPerSupportedFlagInInvariantCulture()
        {
            var sc = new SmartComponent { Name = "SC", Visible = false };
            // Values[3] becomes the fourth entry of the written matrix and is the only one that
            // differs from identity.
            sc.Transform.Matrix.Values[3] = 0.5;
            sc.Properties["Colour"] = new DynamicProperty { Name = "Colour", Value = Color.Red };
            // The property and the signal share the item text Colour, so a single item writes
            // both.
            sc.IOSignals["Colour"] = new IOSignal { Name = "Colour", Value = 2.5 };
            var mech = new Mechanism { Name = "Robot", JointValues = new[] { 0, 1.5 } };
            XElement scElem = null, mechElem = null;

            await InGerman(() =>
            {
                scElem = Write(sc, ObjectStates.DynamicProperty | ObjectStates.IOSignal | ObjectStates.Transform | ObjectStates.Visible, "Colour");
                // A mechanism has no dynamic properties or signals: those flags are skipped.
                mechElem = Write(mech, ObjectStates.DynamicProperty | ObjectStates.IOSignal | ObjectStates.JointValues, "Colour");
                return Task.CompletedTask;
            });

            // One element per supported flag is expected, in this fixed order.
            Assert.Equal(new[] { "DynamicProperty", "IOSignal", "Transform", "Visible" },
                scElem.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("Colour", (string)scElem.Element("DynamicProperty").Attribute("name"));
            // Color.Red is expected as its ARGB integer: A=255, R=255, G=0, B=0 gives 0xFFFF0000,
            // which is -65536 as a signed int.
            Assert.Equal("-65536", (string)scElem.Element("DynamicProperty").Attribute("value"));
            Assert.Equal("2.5", (string)scElem.Element("IOSignal").Attribute("value"));
            // 0.5 and 2.5 keep their dot under de-DE, and Visible is written as "False".
            Assert.Equal("1 0 0 0.5 0 1 0 0 0 0 1 0 0 0 0 1", (string)scElem.Element("Transform").Attribute("matrix"));
            Assert.Equal("False", (string)scElem.Element("Visible").Attribute("value"));
            // Joint values are written space-separated: 0 and 1.5 give "0 1.5".
            Assert.Equal("<Object><JointValues values=\"0 1.5\" /></Object>", mechElem.ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void AttachmentParentGivesParentIdAndOffsetOrEmptyAttributes()
        {
            var station = new Station();
            Project.ActiveProject = station;
            var parent = new Mechanism { Name = "Robot" };
            var child = new Part { Name = "Tool" };
            var loose = new Part { Name = "Loose" };
            station.GraphicComponents.Add(parent);
            station.GraphicComponents.Add(child);
            station.GraphicComponents.Add(loose);
            var offset = new ABB.Robotics.Math.Matrix4();
            // Values[7] is the eighth matrix entry, as the expected string shows.
            offset.Values[7] = 0.25;
            station.Attachments.Add(new Attachment { AttachmentParent = parent, AttachmentChild = child, Offset = offset });
            // An attachment without a parent is passed over.
            station.Attachments.Add(new Attachment { AttachmentChild = loose });

            XElement att = Write(child, ObjectStates.AttachmentParent, "Attachment").Element("AttachmentParent");
            XElement none = Write(loose, ObjectStates.AttachmentParent, "Attachment").Element("AttachmentParent");

            // The child is expected to get the parent's UniqueId and the offset matrix; the loose
            // part gets both attributes as empty strings.
            Assert.Equal(parent.UniqueId, (string)att.Attribute("parentId"));
            Assert.Equal("1 0 0 0 0 1 0 0.25 0 0 1 0 0 0 0 1", (string)att.Attribute("matrix"));
            Assert.Equal("", (string)none.Attribute("parentId"));
            Assert.Equal("", (string)none.Attribute("matrix"));
        }

        [Fact]
        public void JointValuesOnNonMechanismThrows()
        {
            StateTreeNode item = Item(new SmartComponent { Name = "SC" }, ObjectStates.JointValues, "Joints");

            // Writing joint values for an object that is not a mechanism is expected to end in
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => item.WriteStandardValue(new XElement("Object")));
        }

        [Fact]
        public async Task WriteControllerValueWritesPersistentsAndSignalsButNothingForUnknown()
        {
            var ctrl = new RsIrc5Controller { Name = "IRB" };
            var conn = ctrl.GetControllerConnection();
            // The controller connection's RobData and IO tables are filled directly, and the
            // written values come from these entries.
            conn.RobData.Values["T_ROB1/Main/counter"] = "5";
            conn.IO.Signals["di_Start"] = new IOSignalProperties { LogicalValue = new LogicalValue { IsDigital = true, DigitalValue = 1 } };
            // di_Start is digital with value 1; ao_Speed is analog 2.5f, which is exact in float
            // and so prints as 2.5.
            conn.IO.Signals["ao_Speed"] = new IOSignalProperties { LogicalValue = new LogicalValue { AnalogValue = 2.5f } };
            var objNode = new StateTreeNode(ctrl, "IRB", "Controller", true);
            var items = new[]
            {
                new StateTreeNode(ObjectStates.PersVariable, "T_ROB1/Main/counter", null, true),
                new StateTreeNode(ObjectStates.IOSignalProp, "di_Start", null, true),
                new StateTreeNode(ObjectStates.IOSignalProp, "ao_Speed", null, true),
                new StateTreeNode(ObjectStates.PersVariable | ObjectStates.IOSignalProp, "T_ROB1/Main/missing", null, true),
            };
            var ctrlElem = new XElement("Controller");
            await InGerman(async () =>
            {
                foreach (StateTreeNode item in items)
                {
                    // Each item goes under the controller node before it is written, matching the
                    // tree shape the writer expects.
                    objNode.Children.Add(item);
                    await item.WriteControllerValue(ctrlElem);
                }
            });

            // The persistent becomes a PersVariabel element keyed by its symbol URL, and the
            // signals become IOSignal elements; the last item, found in neither table, adds
            // nothing even with both flags set.
            Assert.Equal("<Controller>"
                + "<PersVariabel symbolURL=\"T_ROB1/Main/counter\" value=\"5\" />"
                + "<IOSignal name=\"di_Start\" value=\"1\" />"
                + "<IOSignal name=\"ao_Speed\" value=\"2.5\" />"
                + "</Controller>", ctrlElem.ToString(SaveOptions.DisableFormatting));
        }
    }
}
