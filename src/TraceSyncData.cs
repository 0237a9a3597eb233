/*
 * Sync states stored numerically in the trace table's status column; None means the hash has no
 * row.
 */
namespace DLL_SFApi
{
    public enum TraceSyncStatus
    {
        None=-1,
        Saved=0,
        ToPlatform=1,
        ToMom=2        
    }
    public class LocalTraceInfo
    {
        private string postdata;
        private string data_hash;
        private string hash;
        private string gtins;
        TraceSyncStatus traceSyncStatus;
    }
}
