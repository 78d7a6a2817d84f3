// Stand-in for the accounts engine's interop types: declarations only, with the members the
// program calls. The engine itself is a host program created through COM on Windows.
namespace SdoEng
{
    public interface Workspaces
    {
        object Add(object Name);
    }

    /// <summary>
    /// A connection to one set of accounts data. CreateObject hands back a late-bound object,
    /// as the engine's variant results do.
    /// </summary>
    public interface WorkSpace : IWorkSpace
    {
        new dynamic CreateObject(string Name);
    }

    public interface SDOError
    {
        string Text { get; }
        ErrorCode Code { get; }
    }

    public enum ErrorCode
    {
        sdoLogonNameInUse
    }

    public interface Field
    {
        dynamic Value { get; set; }
    }

    public interface Fields
    {
        Field Item(object Index);
        Field Item(ref object Index);
        [System.Runtime.CompilerServices.IndexerName("Fields")]
        Field this[object Index] { get; }
    }
}
