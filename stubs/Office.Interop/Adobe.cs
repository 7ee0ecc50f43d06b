// Plain stand-in for the Photoshop and Illustrator COM type libraries (hosts that are not here):
// the interfaces and members the badge calls. Only a running host implements them.
using System.Collections;

namespace Photoshop
{
    public interface _Application
    {
        Documents Documents { get; }
        Document ActiveDocument { get; set; }
        Document Open(string Document, object As = null, object AsSmartObject = null);
    }

    public interface Application : _Application { }

    public interface Documents : IEnumerable
    {
        int Count { get; }
    }

    public interface Document
    {
        string FullName { get; }
        string Name { get; }
        bool Saved { get; }
        Application Application { get; }
        void Save();
        void Close(object Saving = null);
    }
}

namespace Illustrator
{
    public interface _Application
    {
        Documents Documents { get; }
        Document ActiveDocument { get; set; }
        Document Open(string File, object DocumentColorSpace = null, object Options = null);
    }

    public interface Application : _Application { }

    public interface Documents : IEnumerable
    {
        int Count { get; }
    }

    public interface Document
    {
        string FullName { get; }
        string Name { get; }
        bool Saved { get; }
        Application Application { get; }
        void Save();
        void Close(object Saving = null);
    }
}

namespace Shell32
{
    /// <summary>The shell's automation object (a COM class on Windows).</summary>
    public class Shell
    {
        public Shell()
        {
            throw new System.PlatformNotSupportedException("The Windows shell is not here.");
        }

        public virtual Folder NameSpace(object vDir) => null;
    }

    public interface Folder
    {
        string Title { get; }
    }
}
