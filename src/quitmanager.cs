using System;
using UnityEngine;

// Use this class to quit the app and show confirmation message
// before complete exit
public class QuitManager:MonoBehaviour
{
	/// <summary>
	/// Static, so the state is shared by every QuitManager instance.
	/// </summary>
	private static bool _confirmationShown = false;

	private static bool _confirmRequired;
    private static Gui.InfoMessageForm form;

	// Request to quit the app
	public static void TryDo( Action action)
	{
		// Was consired that exit request can occur only during gameplay
        if (GameCore.isGameStarted && _confirmRequired)	return;
        
		action.Invoke();
	}
	
	// Will attempt to quit.	 
    private void OnApplicationQuit()
	{
        if (GameCore.isGameStarted && _confirmRequired)
		{
			// Cancels the quit and shows the prompt instead; only the Yes answer quits for real.
			Application.CancelQuit();
			
			// Closes a prompt that is still open so two prompts never stack.
			if (_confirmationShown) form.close(); // just to be on the safe side:) 
            form = Gui.InfoMessageForm.show();
            form.setTitle("PMP_Tooltip_Exit");
            form.setText("MT_PlayerIsExitGameConfirm");
            form.init(Gui.InfoMessageForm.DialogMode.YesNo,Gui.InfoMessageForm.BackType.Princess, OnButtonClicked);
            _confirmationShown = true;
        }
	}

    private void OnButtonClicked(Gui.InfoMessageForm.InfoButton button)
    {
        _confirmationShown = false;
        if (button == Gui.InfoMessageForm.InfoButton.Button1)
        {
            // Cleared before Application.Quit so that the OnApplicationQuit call this triggers
            // does not cancel the quit again.
            _confirmRequired = false;
            Application.Quit();
        }
    }

	/// <summary>
	/// Turns off the confirmation, so later quits and TryDo actions go ahead at once.
	/// </summary>
	public static void switchOff()
	{
		_confirmRequired = false;
	}
	
}
