namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Node that stands for another object in the browser.
    /// </summary>
    public class SpecialNodeReference : SpecialNodeBase
    {
        public SpecialNodeReference(object parent, object refObj)
            : base(parent)
        {
            ReferencedObject = refObj;
        }

        public object ReferencedObject { get; }
    }
}
