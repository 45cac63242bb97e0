using ValleTia.AttachmentManager;

namespace ValleTia
{
    /// <summary>
    /// The add-in's entry: the host calls AddinMain when it loads the add-in.
    /// </summary>
    public static class AddIn
    {
        public static void AddinMain()
        {
            AttachCommands.Initialize();
        }
    }
}
