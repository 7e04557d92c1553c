/*
 * Enumerates set kinds with explicit values that leave gaps.
 */
namespace CyvaVel.WcfClient
{
    public enum dtype
    {
        boolSET = 1,
        /// <summary>
        /// The implicit values follow the previous member, so statSET is 2 and userSET is 12.
        /// </summary>
        statSET,
        stringSET = 5,
        wikiSET = 7,
        attachmentSET = 11,
        userSET
    };
}
