/*
 * Callback that receives a bool result and a list of string ids.
 */
using System.Collections.Generic;

public delegate void openAppRequestsPromptDelegate(bool result, List<string> snIds);
