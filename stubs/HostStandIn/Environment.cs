// Stand-in for the host's user interface: command bar controls, selection, windows and tree
// images, written from the add-in's calls. The host's part makes the controls and raises their
// events with the Raise methods.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;

namespace ABB.Robotics.RobotStudio.Environment
{
    public delegate void DisplayCommandGroupEventHandler(object sender, DisplayCommandGroupEventArgs e);
    public delegate void CommandGroupExecuteCommandEventHandler(object sender, CommandGroupExecuteCommandEventArgs e);
    public delegate void TrackCommandBarControlEventHandler(object sender, TrackCommandBarControlEventArgs e);
    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

    public class CommandBarControl
    {
        static readonly Dictionary<string, CommandBarControl> s_controls = new Dictionary<string, CommandBarControl>();

        /// <summary>
        /// Makes the control with this id; FromID then finds it.
        /// </summary>
        public CommandBarControl(string id)
        {
            Id = id;
            s_controls[id] = this;
        }

        public string Id { get; }

        public static CommandBarControl FromID(string id)
        {
            s_controls.TryGetValue(id, out CommandBarControl control);
            return control;
        }
    }

    public class CommandBarButtonGroup : CommandBarControl
    {
        public CommandBarButtonGroup(string id) : base(id)
        {
        }

        public event DisplayCommandGroupEventHandler DisplayCommandGroup;
        public event CommandGroupExecuteCommandEventHandler ExecuteCommand;
        public event TrackCommandBarControlEventHandler TrackCommandBarControl;

        /// <summary>
        /// Opens the menu: returns the headers and items it shows.
        /// </summary>
        public DisplayCommandGroupEventArgs RaiseDisplayCommandGroup()
        {
            var e = new DisplayCommandGroupEventArgs(Id);
            DisplayCommandGroup?.Invoke(this, e);
            return e;
        }

        public void RaiseExecuteCommand(object tag)
        {
            ExecuteCommand?.Invoke(this, new CommandGroupExecuteCommandEventArgs(Id, tag));
        }

        public void RaiseTrackCommandBarControl(object tag)
        {
            TrackCommandBarControl?.Invoke(this, new TrackCommandBarControlEventArgs(Id, tag));
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string id) : base(id)
        {
        }

        public event UpdateCommandUIEventHandler UpdateCommandUI;
        public event ExecuteCommandEventHandler ExecuteCommand;

        public static new CommandBarButton FromID(string id)
        {
            return CommandBarControl.FromID(id) as CommandBarButton;
        }

        /// <summary>
        /// Asks the handlers whether the button is enabled; it is not unless one says so.
        /// </summary>
        public bool RaiseUpdateCommandUI()
        {
            var e = new UpdateCommandUIEventArgs(Id);
            UpdateCommandUI?.Invoke(this, e);
            return e.Enabled;
        }

        public void RaiseExecuteCommand()
        {
            ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs(Id));
        }
    }

    /// <summary>
    /// One line of a menu: a header or an item with its tag.
    /// </summary>
    public class CommandGroupEntry
    {
        public bool IsHeader { get; set; }
        public string Text { get; set; }
        public object Tag { get; set; }
        public bool Selected { get; set; }
    }

    public class DisplayCommandGroupEventArgs : EventArgs
    {
        public DisplayCommandGroupEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public List<CommandGroupEntry> Entries { get; } = new List<CommandGroupEntry>();

        public void AddHeader(string text)
        {
            Entries.Add(new CommandGroupEntry { IsHeader = true, Text = text });
        }

        public void AddItem(string text, object tag)
        {
            AddItem(text, tag, false);
        }

        public void AddItem(string text, object tag, bool selected)
        {
            Entries.Add(new CommandGroupEntry { Text = text, Tag = tag, Selected = selected });
        }
    }

    public class CommandGroupExecuteCommandEventArgs : EventArgs
    {
        public CommandGroupExecuteCommandEventArgs(string id, object tag)
        {
            Id = id;
            Tag = tag;
        }

        public string Id { get; }
        public object Tag { get; }
    }

    public class TrackCommandBarControlEventArgs : EventArgs
    {
        public TrackCommandBarControlEventArgs(string id, object tag)
        {
            Id = id;
            Tag = tag;
        }

        public string Id { get; }
        public object Tag { get; }
    }

    public class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public bool Enabled { get; set; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public static class Selection
    {
        public static List<object> SelectedObjects { get; } = new List<object>();
    }

    public static class UIEnvironment
    {
        public static List<DocumentWindow> Windows { get; } = new List<DocumentWindow>();
    }

    public class DocumentWindow
    {
        public object Control { get; set; }
        public string Caption { get; set; }
    }
}

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public class GraphicControl
    {
        public static GraphicControl ActiveGraphicControl { get; set; }
    }
}

namespace ABB.Robotics.RobotStudio.UI
{
    public static class UIServices
    {
        public static IComparer<string> NaturalOrderSorter { get; } = new NaturalOrderComparer();

        /// <summary>
        /// Compares digit runs as numbers and the rest as text: "jt2" before "jt10".
        /// </summary>
        class NaturalOrderComparer : IComparer<string>
        {
            public int Compare(string a, string b)
            {
                string[] x = Regex.Split(a ?? "", "([0-9]+)");
                string[] y = Regex.Split(b ?? "", "([0-9]+)");
                for (int i = 0; i < x.Length && i < y.Length; i++)
                {
                    int c = i % 2 == 1
                        ? x[i].TrimStart('0').Length.CompareTo(y[i].TrimStart('0').Length)
                        : string.Compare(x[i], y[i], StringComparison.OrdinalIgnoreCase);
                    if (c == 0)
                        c = string.CompareOrdinal(x[i], y[i]);
                    if (c != 0)
                        return c;
                }
                return x.Length.CompareTo(y.Length);
            }
        }
    }

    public static class TreeImageHelper
    {
        /// <summary>
        /// A blank placeholder image for any key.
        /// </summary>
        public static Image GetImage(string key)
        {
            return new Bitmap(16, 16);
        }
    }
}
