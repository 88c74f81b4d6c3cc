/*
 * Declares an empty internal class in the XFile namespace, with no members.
 */
namespace XFile
{
    class IOsub
    {
    }
}
