/*
 * Enumerates three cache pattern kinds: User 1, Category 2, Pattern 3.
 */
namespace CyvaVel.WcfClient
{
    public enum CachePattern
    {
        User = 1,
        Category,
        Pattern
    }
}
