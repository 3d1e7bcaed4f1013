/*
 * Builds one 64-bit id for a pair of client ids whatever the argument order, with the smaller id
 * in the high 32 bits. For example, (5, 3) and (3, 5) both give (3 << 32) | 5 = 12884901893.
 */
using UnityEngine;

namespace SharedTypes
{
    class PrivateChatIdMaker
    {
        private static long _makeId(long clientId, long clientId2)
        {
            return ((clientId << 32) | clientId2);
        }

        public static long makeRequestId(int clientId, int clientId2)
        {
            if (clientId < clientId2)
            {
                return _makeId(clientId, clientId2);
            } 
            else 
            {
                return _makeId(clientId2, clientId);
            }
        }
    }
}
