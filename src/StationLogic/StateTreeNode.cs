/*
 * Represents one checkable tree entry that selects a piece of station or controller state and can
 * write that state's current value into XML. A node either holds a ProjectObject in its Tag or
 * only a set of ObjectStates flags. Object finds the owning object by searching the node's
 * ancestors for the first tagged one. The public writers pass that object, the node's States and
 * its Text (the property, signal or symbol name) to private writers. These add one child element
 * per matching flag, with each value turned into text by FormatValue.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ValleTia.StationLogic
{
    public class StateTreeNode : WpfCheckedTreeNode
    {
        #region Constructor
        /// <summary>
        /// Object node: the ProjectObject goes into Tag, so this node and the state nodes below it
        /// resolve to it through Object. States starts as None.
        /// </summary>
        public StateTreeNode(ProjectObject obj, string text, string imageKey, bool check)
        {
            Tag = obj;
            States = ObjectStates.None;
            Text = text;
            IsChecked = check;
            if (!string.IsNullOrEmpty(imageKey))
            {
                // Every key ending in MechanismLink is shown with the Link image instead of its
                // own.
                if (imageKey.EndsWith("MechanismLink"))
                    imageKey = "Link";
                Image = TreeImageHelper.GetImage(imageKey);
            }
        }
        /// <summary>
        /// State node: it sets no Tag, so its Object comes from the nearest ancestor that holds
        /// one. Its Text names the item whose value is written.
        /// </summary>
        public StateTreeNode(ObjectStates states, string text, string image, bool check)
        {
            States = states;
            Text = text;
            IsChecked = check;
            if (!string.IsNullOrEmpty(image))
                Image = TreeImageHelper.GetImage(image);
        }
        #endregion

        #region Public properties
        public ObjectStates States { get; set; }
        public ProjectObject Object
        {
            get
            {
                // Ancestors(true) is searched for the first node whose Tag is a ProjectObject, so
                // a state node under an object node yields that object.
                return Ancestors(true).FirstOrDefault(n => n.Tag is ProjectObject).Tag as ProjectObject;
            }
        }
        #endregion

        #region Methods
        public void WriteStandardValue(XElement objectElem)
        {
            WriteStandardValue(objectElem, Object, States, Text);
        }
        public Task WriteControllerValue(XElement ctrlElem)
        {
            return WriteControllerValue(ctrlElem, Object as RsIrc5Controller, States, Text);
        }
        #region Write standard properties
        /// <summary>
        /// Each flag is tested on its own, so a node with several flags adds several elements. A
        /// flag is skipped when the object does not implement the interface that flag needs.
        /// </summary>
        void WriteStandardValue(XElement objectElem, ProjectObject projObj, ObjectStates states, string item)
        {

            if (states.HasFlag(ObjectStates.DynamicProperty) && projObj is IHasDynamicProperties dynProp)
            {
                var prop = dynProp.Properties[item];
                objectElem.Add(new XElement("DynamicProperty",
                    new XAttribute("name", prop.Name),
                    new XAttribute("value", FormatValue(prop.Value))
                    ));
            }
            if (states.HasFlag(ObjectStates.IOSignal) && projObj is IHasIOSignals ioSignals)
            {
                var sig = ioSignals.IOSignals[item];
                objectElem.Add(new XElement("IOSignal",
                    new XAttribute("name", sig.Name),
                    new XAttribute("value", FormatValue(sig.Value))
                    ));
            }
            if (states.HasFlag(ObjectStates.Transform) && projObj is IHasTransform hasTransform)
            {
                Matrix4 matrix = hasTransform.Transform.Matrix;
                objectElem.Add(new XElement("Transform",
                    new XAttribute("matrix", FormatValue(matrix))));
            }
            if (states.HasFlag(ObjectStates.Visible) && projObj is IGfxObject gfxObj)
            {
                objectElem.Add(new XElement("Visible",
                       new XAttribute("value", FormatValue(GfxProperties.GetVisible(gfxObj, false)))));
            }
            if (states.HasFlag(ObjectStates.AttachmentParent) && projObj is IAttachableChild attChild)
            {
                // Takes the first attachment whose child is this object and which has a parent.
                // When there is none, both attributes are written as empty strings.
                Attachment att = ((Station)projObj.ContainingProject).Attachments.FirstOrDefault(a => a.AttachmentChild == projObj && a.AttachmentParent != null);
                objectElem.Add(new XElement("AttachmentParent",
                    new XAttribute("parentId", att != null ? att.AttachmentParent.UniqueId : string.Empty),
                    new XAttribute("matrix", att != null ? FormatValue(att.Offset) : string.Empty)));
            }
            if (states.HasFlag(ObjectStates.JointValues))
            {
                double[] jVals = (projObj as Mechanism).GetJointValues();
                objectElem.Add(new XElement("JointValues",
                     new XAttribute("values", FormatValue(jVals))));
            }
        }
        #endregion
        #region Write controller values
        async Task WriteControllerValue(XElement ctrlElem, RsIrc5Controller ctrl, ObjectStates states, string item)
        {
            // Both reads go through the controller connection. Any exception is caught and
            // ignored, so elements already added stay in place and the returned task completes
            // without error.
            var conn = ctrl.GetControllerConnection();
            try
            {
                if (states.HasFlag(ObjectStates.PersVariable))
                {
                    var value = await conn.RobData.GetValue(item);
                    ctrlElem.Add(new XElement("PersVariabel",
                        new XAttribute("symbolURL", item),
                        new XAttribute("value", value)
                        ));
                }
                if (states.HasFlag(ObjectStates.IOSignalProp))
                {
                    // The digital value is cast to float so that it and the analog value share one
                    // type in the conditional.
                    var prop = await conn.IO.GetIOSignalProperties(item);
                    ctrlElem.Add(new XElement("IOSignal",
                        new XAttribute("name", item),
                        new XAttribute("value", FormatValue(prop.LogicalValue.IsDigital ? (float)prop.LogicalValue.DigitalValue : prop.LogicalValue.AnalogValue))
                        ));
                }
            }
            catch { }
        }
        /// <summary>
        /// Produces invariant-culture text. Null gives an empty string, a ProjectObject gives its
        /// UniqueId, and a Color gives its ToArgb integer, e.g. opaque red becomes -65536.
        /// </summary>
        string FormatValue(object value)
        {
            string formatValue = string.Empty;
            // Format the values into the a format thats useful for stationviewer instance values.
            if (value != null)
            {
                if (value is ProjectObject obj)
                    formatValue = obj.UniqueId;
                else if (value.GetType().IsArray)
                {
                    // Array items are joined with single spaces, e.g. joint values {10.5, 0, -90}
                    // become "10.5 0 -90". The trailing space the loop adds is trimmed.
                    foreach (object item in (Array)value)
                        formatValue += Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture) + " ";
                    formatValue = formatValue.TrimEnd(' ');
                }
                else if (value is System.Drawing.Color c)
                    formatValue = c.ToArgb().ToString();
                else
                    formatValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return formatValue;
        }
        #endregion
        #endregion


    }
}
