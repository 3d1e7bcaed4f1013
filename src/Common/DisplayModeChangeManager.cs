/*
 * Carries settings changes to the engine and audio. A GUI screen-mode event is written back to
 * GameSettings as the full-screen option. onChangeSetting applies a changed option to render
 * quality, Unity's full-screen flag or a mute flag, and ignores options it does not list.
 */
namespace Common
{
	public static class DisplayModeChangeManager
	{
		public static void OnManagerEvent( Gui.Manager theManager, Gui.ManagerEvent theEvent, object theParam0, object theParam1 )
		{
			switch( theEvent )
			{
				case Gui.ManagerEvent.ScreenMode:
					GameSettings.SetBoolOption( GameSettings.Options.FULL_SCREEN, (bool)theParam0 );
					break;
			}
		}

		public static void onChangeSetting( GameSettings.Options option, object newValue )
		{
			switch( option )
			{
				case GameSettings.Options.HD_MODE:
					bool isHD = (bool)newValue;
					// HD on selects render-quality preset 1 and HD off selects preset 0.
					var quality = (GameSettings.RenderQualityPreset)( isHD ? 1 : 0 );
					GameSettings.SetRenderQuality( quality );
					break;
				case GameSettings.Options.FULL_SCREEN:
					UnityEngine.Screen.fullScreen = (bool)newValue;
					break;
				case GameSettings.Options.SOUND_MUTE:
					Audio.SoundManager.Singleton.Mute = (bool)newValue;
					break;
				case GameSettings.Options.MUSIC_MUTE:
					Audio.MusicManager.Singleton.Mute = (bool)newValue;
					break;
			}
		}
	}
}
