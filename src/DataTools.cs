using System;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using UnityEngine;

/// <summary>
/// Checks of the social network's answers and the error dialog for their status codes.
/// </summary>
public static class DataTools
{
	/// <summary>
	/// True when a wall post answer is a JSON object without "error"; otherwise status tells why
	/// (a transport error, text that is not JSON, an OAuth error or another error), and with
	/// showError the player sees it.
	/// </summary>
	public static bool CheckFBPostResponce(WWW r, out StatusCodeDef status, bool showError)
	{
		status = StatusCodeDef.OK;
		if (!string.IsNullOrEmpty(r.error))
		{
			status = StatusCodeDef.FBREQ_ERROR;
		}
		else
		{
			JsonObject answer = null;
			try
			{
				answer = JsonConvert.Import<JsonObject>(r.text);
			}
			catch (Exception)
			{
				answer = null;
			}

			if (answer == null)
			{
				status = StatusCodeDef.NOT_JSON_DATA;
			}
			else if (answer.Contains("error"))
			{
				JsonObject error = answer["error"] as JsonObject;
				string type = error != null ? error["type"] as string : null;
				if (type == null)
					status = StatusCodeDef.FBREQ_ERROR_SERVER_PARSING;
				else if (type == "OAuthException")
					status = StatusCodeDef.FBREQ_OAUTH_EXCEPTION;
				else
					status = StatusCodeDef.FBREQ_NOTDEFINED_EXCEPTION;
			}
		}

		if (status != StatusCodeDef.OK && showError)
			ShowErrorMessageDialog(status);
		return status == StatusCodeDef.OK;
	}

	/// <summary>
	/// An OK-only message with the text "STATUS_CODE_&lt;name&gt;".
	/// </summary>
	public static void ShowErrorMessageDialog(StatusCodeDef status)
	{
		Debug.LogError("Social network request failed: " + status);
		Gui.InfoMessageForm form = Gui.InfoMessageForm.show();
		if (form == null)
			return;
		form.setText("STATUS_CODE_" + status.ToString());
		form.init(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess, null, null);
		form.setTitle("MT_Error");
	}
}
