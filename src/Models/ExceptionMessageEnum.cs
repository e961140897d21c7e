/*
 * Kinds of failure: local file, network, database and four upload stages.
 */
namespace valrarex.Models
{
    public enum ExceptionMessageEnum
    {
        LocalFile,
        NetWork,
        DataBase,
        UpLoad_Fingerprint,
        UpLoad_GetUrl,
        UpLoad_BreakPoint,
        UpLoad_Chunk,
    }
}
