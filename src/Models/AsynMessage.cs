/*
 * Names the views that an asynchronous load can be aimed at.
 */
namespace valrarex.Models
{
    public enum AsynMessage
    {
        OpenFolder,
        Classify,
        Search,
        MyShare,
        ShareFm,
        Recycle,
    }
}
