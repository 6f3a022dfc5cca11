// Stand-in for the maker's BLL assembly, which cannot be had: the base class that the
// business classes of the back office derive from. Nothing here calls a member of it.
namespace BLL
{
    public class BllDisposable
    {
    }
}
