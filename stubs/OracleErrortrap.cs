// Stand-in for the maker's OracleErrortrap assembly, which cannot be had: it turns an Oracle
// error into the message the caller reads from gcErrormessage.
namespace OracleErrortrap
{
    public static class oraerror
    {
        public static void Oraclegenericerror(string tcMessage, Ldcommon.ldclasslibrary loLdcommon)
        {
            loLdcommon.gcErrormessage = "Oracle Error: " + tcMessage;
        }
    }
}
