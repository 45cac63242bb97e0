// Stand-in for the host's project objects, undo and settings: plain data and behaviour,
// written from the add-in's calls. The host's part (the example, a test) sets the static state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio
{
    public class ProjectObject
    {
        List<ProjectObject> m_children = new List<ProjectObject>();

        public ProjectObject()
        {
            Children = new ChildCollection<ProjectObject>(this);
        }

        public string Name { get; set; }
        public ProjectObject Parent { get; internal set; }
        public string UniqueId { get; } = Guid.NewGuid().ToString();
        public ChildCollection<ProjectObject> Children { get; }
        internal IEnumerable<ProjectObject> ChildList => m_children;

        public Project ContainingProject
        {
            get
            {
                ProjectObject po = this;
                while (po != null && !(po is Project))
                    po = po.Parent;
                return (Project)po;
            }
        }

        /// <summary>
        /// Everything below this object, depth-first, with the object itself first if asked.
        /// </summary>
        public IEnumerable<ProjectObject> Descendants(bool includeSelf)
        {
            if (includeSelf)
                yield return this;
            foreach (ProjectObject child in m_children.ToArray())
                foreach (ProjectObject po in child.Descendants(true))
                    yield return po;
        }

        internal void AddChild(ProjectObject child)
        {
            child.Parent?.m_children.Remove(child);
            m_children.Add(child);
            child.Parent = this;
        }

        internal bool RemoveChild(ProjectObject child)
        {
            if (!m_children.Remove(child))
                return false;
            child.Parent = null;
            return true;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The children of one object that are of type T; adding one makes the owner its parent.
    /// </summary>
    public class ChildCollection<T> : IEnumerable<T> where T : ProjectObject
    {
        readonly ProjectObject m_owner;

        public ChildCollection(ProjectObject owner)
        {
            m_owner = owner;
        }

        public int Count => this.Count();
        public T this[string name] => this.FirstOrDefault(o => o.Name == name);
        public void Add(T item) => m_owner.AddChild(item);
        public bool Remove(T item) => Contains(item) && m_owner.RemoveChild(item);
        public bool Contains(T item) => item != null && item.Parent == m_owner;
        public IEnumerator<T> GetEnumerator() => m_owner.ChildList.OfType<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A station or a library: the root of what is saved in one file.
    /// </summary>
    public class Project : GraphicComponent
    {
        static Project s_activeProject;

        public static event EventHandler ActiveProjectChanged;
        public static UndoContext UndoContext { get; } = new UndoContext();

        public static Project ActiveProject
        {
            get { return s_activeProject; }
            set
            {
                s_activeProject = value;
                ActiveProjectChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public virtual void SaveCopyAs(string fileName)
        {
            throw new NotSupportedException();
        }
    }

    public enum CancelUndoStepType
    {
        Rollback,
        Commit
    }

    /// <summary>
    /// The undo log: the stand-in's own changes log how to undo them, and a rollback runs what
    /// was logged since the last step ended, newest first.
    /// </summary>
    public class UndoContext
    {
        readonly List<Action> m_undo = new List<Action>();

        public bool IsInUndoStep { get; private set; }

        public void AppendToUndoStep(string name)
        {
            IsInUndoStep = true;
        }

        public void EndUndoStep()
        {
            IsInUndoStep = false;
            m_undo.Clear();
        }

        public void CancelUndoStep(CancelUndoStepType type)
        {
            if (type == CancelUndoStepType.Rollback)
                for (int i = m_undo.Count - 1; i >= 0; i--)
                    m_undo[i]();
            m_undo.Clear();
            IsInUndoStep = false;
        }

        internal void Log(Action undo)
        {
            m_undo.Add(undo);
        }
    }

    public class ProjectDocument
    {
        public ProjectDocument(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        public byte[] Data { get; }
    }

    public enum FeatureLevel
    {
        Basic,
        Premium,
        Development
    }

    public static class AppConfiguration
    {
        /// <summary>
        /// The product level; Development only when a test's own call sets it.
        /// </summary>
        public static FeatureLevel FeatureLevel { get; internal set; } = FeatureLevel.Premium;
    }

    /// <summary>
    /// A physical quantity with its display unit; lengths are shown in millimetres.
    /// </summary>
    public class Quantity
    {
        public static Quantity Length { get; } = new Quantity { ActiveMeasuringUnit = new MeasuringUnit(1000, "mm") };

        public MeasuringUnit ActiveMeasuringUnit { get; private set; }
    }

    public class MeasuringUnit
    {
        readonly double m_factor;
        readonly string m_symbol;

        public MeasuringUnit(double factor, string symbol)
        {
            m_factor = factor;
            m_symbol = symbol;
        }

        public string ConvertFromSIToDisplayString(double value)
        {
            return (value * m_factor).ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + " " + m_symbol;
        }
    }
}
