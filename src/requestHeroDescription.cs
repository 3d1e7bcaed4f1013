/*
 * Callback that receives a bool bResult and a SimpleHeroDescription.
 */
using Protocol;

public delegate void requestHeroDescription(bool bResult, SimpleHeroDescription desc);
