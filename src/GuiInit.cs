/*
 * Unity component that loads GUI resources. The first Awake sets the form and widget paths and
 * loads configs, atlases, fonts, tutorial data and widget XMLs once, guarded by a static flag.
 * Every Awake retries three staged loads of fonts, images and sounds until the bundle loader
 * reports their asset bundles ready. Start applies the saved mute settings and resets the global
 * audio listener.
 */
using Gui;
using UnityEngine;

class GuiInit : MonoBehaviour
{
	public string FormPath = "forms/";
	public string WidgetPath = "widgets/";
	/// <summary>
	/// These guards are static, so every GuiInit instance shares them and each stage runs at most
	/// once.
	/// </summary>
	private static bool bInitialized = false;
    private static bool bFontResourcesLoaded = false;
    private static bool bImageResourcesLoaded = false;
    private static bool bAudioResourcesLoaded = false;

	void Awake()
	{
		// Called on every Awake, before the one-time guard.
		ResourcesEx.LoadResourcesList();

		if (!bInitialized)
		{
			bInitialized = true;
			
			Manager.Singleton.FormPath = FormPath;
			Manager.Singleton.WidgetPath = WidgetPath;

			DescriptionManager.Singleton.Load("config/gui");
			ResourceManager.Singleton.Load("config/resources");

			string atlases = "atlases";
			ResourceManager.Singleton.LoadAtalses("textures/interface/atlases", atlases);

			ResourceManager.Singleton.LoadFonts("fonts/european");
			ResourceManager.Singleton.LoadFonts("fonts/european(hd)");
			ResourceManager.Singleton.LoadFonts("fonts/korean");
			ResourceManager.Singleton.LoadFonts("fonts/korean(hd)");
			
			TutorialManager.Singleton.Load("config/tutorial");

			Manager.Singleton.PreloadWidgetXMLs();
			
			Debug.Log("Gui: Loaded resources");
		}

        // Each staged load waits for its bundles. If they aren't loaded yet, the flag stays false
        // and a later Awake of some GuiInit tries again.
        if (!bFontResourcesLoaded && (GameCore.getBundleLoader() != null) && GameCore.getBundleLoader()._assetsLoader.isLoaded("fonts_korean"))
        {
            bFontResourcesLoaded = true;
            ResourceManager.Singleton.LoadAllFonts();
        }

        if (!bImageResourcesLoaded && (GameCore.getBundleLoader() != null) &&
            GameCore.getBundleLoader()._assetsLoader.isLoaded("textures") &&
            GameCore.getBundleLoader()._assetsLoader.isLoaded("atlases"))
        {
            bImageResourcesLoaded = true;
            ResourceManager.Singleton.LoadAllCursors();
            ResourceManager.Singleton.LoadAllAtlases();
            ResourceManager.Singleton.IsImageResourcesLoaded = true;
            Debug.Log("Gui.ResourceManager: Loaded all textures");
        }

        if (!bAudioResourcesLoaded && (GameCore.getBundleLoader() != null) &&
            GameCore.getBundleLoader()._assetsLoader.isLoaded("if_golem_attack") &&
            GameCore.getBundleLoader()._assetsLoader.isLoaded("if_duel_of_the_winds") &&
            GameCore.getBundleLoader()._assetsLoader.isLoaded("if_in_the_heart_of_battle") &&
            GameCore.getBundleLoader()._assetsLoader.isLoaded("if_journey"))
        {
            bAudioResourcesLoaded = true;
            ResourceManager.Singleton.LoadSoundGroup(string.Empty);
            Debug.Log("Gui.ResourceManager: Loaded all sounds");
        }
	}
	
	void Start()
	{
		//================================
		// Logic how mute sound and music
		//================================
		bool bMuteSound = GameSettings.GetBoolOption(GameSettings.Options.SOUND_MUTE);
		Audio.SoundManager.Singleton.Mute = bMuteSound;
		
		bool bMuteMusic = GameSettings.GetBoolOption(GameSettings.Options.MUSIC_MUTE);
		Audio.MusicManager.Singleton.Mute = bMuteMusic;
		
		// Volume and pause are reset unconditionally; muting is left to the sound and music
		// managers.
		AudioListener.volume = 1f;
		AudioListener.pause = false;
	}
}
