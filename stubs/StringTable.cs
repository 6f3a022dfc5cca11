// Stand-in for the maker's hidden string table, which cannot be had and is not rebuilt: every entry
// reads as empty. The code reaches it under four names; EmbeddedResources.StringTable is the one
// stand-in, and StringTable, A.c5017699bd238949a5e6169185bb7bd00 and lmz hand on to it. The jobs
// whose SQL or keys sit in the table therefore end in their own error message.
namespace EmbeddedResources
{
    public class StringTable
    {
        public static string ReadString(int tnId)
        {
            return string.Empty;
        }
    }
}

public class StringTable : EmbeddedResources.StringTable
{
    public static string Get(int tnId)
    {
        return ReadString(tnId);
    }
}

namespace A
{
    public class c5017699bd238949a5e6169185bb7bd00 : EmbeddedResources.StringTable
    {
        public static string cefacc22d6b4f97f3e9b910add22e9b3f(int tnId)
        {
            return ReadString(tnId);
        }
    }
}
