/*
 * An empty class in the data access namespace, with no members.
 */
namespace QLLINHKIEN.DAL
{
    class Utility
    {
    }
}
