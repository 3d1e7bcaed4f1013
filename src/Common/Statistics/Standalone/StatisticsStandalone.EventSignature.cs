/*
 * Numbers the kinds of statistics event from 1 to 9. Each value is explicit, so reordering the
 * members keeps its number.
 */
namespace Common.Statistics.Standalone
{

internal enum EventType
{
	ApplicationAdded = 1
	, PageRequest = 2                    
	, UserInformation = 3                
	, CustomEvent = 4                    
	, InviteSent = 5                     
	, InviteResponse = 6                 
	, RevenueTracking = 7                
	, StreamPost = 8                     
	, GoalCount = 9                      
}

}
