/*
 * Drives a loading screen: StartShow picks the level type, a random tip and the screen mode, and
 * StartProgress reads each bundle's byte size from client_meta. On every OnUpdate the form
 * recomputes which widgets are visible and sets their values. It also takes a size-weighted load
 * fraction from the bundle loader and picks a background image, a text line and a comics page from
 * it. PlayerPrefs records the version for which loading has reached 95%, choosing between
 * first-run and later text. A one-time timed splash is removed after splash_time seconds.
 */
namespace Gui
{
	public class LoadingForm : Form
	{
		#region Constants

		/// <summary>
		/// ключ для хранения в PlayerPrefs версии, для которой игра уже загружалась
		/// </summary>
		private const string IsFirstLoadingName = "isFirstLoading";
		
		public const string TypeName = "LoadingForm";
		
		[Widget.BindWidget("fore_comics")]
		protected ImageWidget _fore_comics;
		
		[Widget.BindWidget("logo_comics")]
		protected ImageWidget _logo_comics;
		
		[Widget.BindWidget("progress_back_comics")]
		protected ImageWidget _progressBack_comics;
		
		[Widget.BindWidget("progress_comics")]
		protected ProgressWidget _progress_comics;
		
		[Widget.BindWidget("paper_comics")]
		protected ImageWidget _paper_comics;
		
		[Widget.BindWidget("text_comics")]
		protected RichTextWidget _text_comics;
		
		[Widget.BindWidget("text_comics_1")]
		protected RichTextWidget _text_comics_1;
		
		[Widget.BindWidget("text_comics_2")]
		protected RichTextWidget _text_comics_2;
		
		[Widget.BindWidget("text_comics_3")]
		protected RichTextWidget _text_comics_3;
		
		[Widget.BindWidget("text_comics_4")]
		protected RichTextWidget _text_comics_4;
		
		[Widget.BindWidget("back")]
		protected ImageWidget _back;

		[Widget.BindWidget("logo")]
		protected ImageWidget _logo;

		[Widget.BindWidget("paper")]
		protected ImageWidget _paper;

		[Widget.BindWidget("text")]
		protected RichTextWidget _text;

		[Widget.BindWidget("progress_back")]
		protected ImageWidget _progressBack;

		[Widget.BindWidget("progress")]
		protected ProgressWidget _progress;

		[Widget.BindWidget("version")]
		protected RichTextWidget _version;

		[Widget.BindWidget("terga_splash")]
		protected FillWidget _terga_splash;

		[Widget.BindAttribute("splash_time")]
		protected float _splash_time = 1f;

		/// <summary>
		/// Four text boxes per comics page, three pages: page index 1..3 uses entries (index-1)*4
		/// to (index-1)*4+3, so page 3 reads entries 8 to 11 of the twelve.
		/// </summary>
		private Geom2d.Rect[] text_comics_rects = new Geom2d.Rect[]
		{
			new Geom2d.Rect(55, 480, 180, 65),
			new Geom2d.Rect(295, 130, 135, 65),
			new Geom2d.Rect(212, 205, 155, 70),
			new Geom2d.Rect(530, 475, 180, 65),
			new Geom2d.Rect(95, 212, 100, 30),
			new Geom2d.Rect(270, 310, 90, 45),
			new Geom2d.Rect(560, 225, 120, 50),
			new Geom2d.Rect(0, 0, 100, 20),
			new Geom2d.Rect(55, 238, 140, 45),
			new Geom2d.Rect(397, 140, 165, 85),
			new Geom2d.Rect(515, 468, 150, 30),
			new Geom2d.Rect(530, 510, 150, 30)
		};

		/// <summary>
		/// Same layout as text_comics_rects for screens whose scaled width is at most 960, selected
		/// through _isSmallLoading.
		/// </summary>
		private Geom2d.Rect[] text_comics_small_rects = new Geom2d.Rect[]
		{
			new Geom2d.Rect(51, 425, 180, 65),
			new Geom2d.Rect(291, 92, 135, 65),
			new Geom2d.Rect(208, 167, 155, 70),
			new Geom2d.Rect(526, 420, 180, 65),
			new Geom2d.Rect(91, 174, 100, 30),
			new Geom2d.Rect(266, 272, 90, 45),
			new Geom2d.Rect(556, 187, 120, 50),
			new Geom2d.Rect(0, 0, 100, 20),
			new Geom2d.Rect(51, 200, 140, 45),
			new Geom2d.Rect(393, 102, 165, 85),
			new Geom2d.Rect(511, 430, 150, 30),
			new Geom2d.Rect(540, 462, 150, 30)
		};

		#endregion // Constants


		#region Data members

		private Common.Logger.Logger			_log					= Common.Logger.Logger.get(typeof(LoadingForm));
		private Logic.LogicSession				_session				= GameCore.getSession();
		private System.Random					_random					= new System.Random();

		/// <summary>
		/// Static, so the splash is shown at most once per process, even if the form is created
		/// again.
		/// </summary>
		private static bool						_splash_was_shown		= false;

		private int								_randomInt				= 0;
		private BundleLoader.LevelType			_levelType				= BundleLoader.LevelType.LevelTypeStartup;
		private float							_progressLoading		= 0.0f;
		private string							_levelName				= string.Empty;
		private float							_progressTime			= 0.0f;
		private float							_splash_time_passed		= 0.0f;
		private bool							_isStartup				= false;
		private bool							_isLocation				= false;
		private bool							_isArena				= false;
		private bool							_isComics				= false;
		private bool							_isSmallLoading			= false;

		/// <summary>
		/// Page thresholds for _updateIndex: progress above 0 gives page 1, above 0.5 page 2, above
		/// 0.8 page 3.
		/// </summary>
		private float[]                         _progressComics			= new float[]{0f, 0.5f,0.8f};
		private bool							_isFirstLoading			= true; //"_isFirstLoading" means whether it's "the first session since download the new version" in fact..

		System.Collections.Generic.List<BundleLoader.BundleInfo>	_bundleInfos	= new System.Collections.Generic.List<BundleLoader.BundleInfo>();
		/// <summary>
		/// Bundle name to byte size from client_meta, filled by StartProgress and read by
		/// _updateProgress to weight each bundle's progress.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, long>	_boudlesSizes = new System.Collections.Generic.Dictionary<string, long>();

		private bool _bSetLoadInfoVisible = true;
		private bool _splash_active = false;

		#endregion // Data members


		#region Widget internals

		public LoadingForm() : base()
		{
			// Reset runs only for an exact LoadingForm; subclasses skip it here.
			if (GetType().Equals(typeof(LoadingForm)))
			{
				Reset();
			}

			// True when the stored version differs from the running one, including when nothing
			// has been stored yet; cleared in _updateFormElementsValue once progress reaches 0.95.
			_isFirstLoading = (UnityEngine.PlayerPrefs.GetString(IsFirstLoadingName, string.Empty) != VersionNumber.getVersionString());
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			_progressTime += theDelta;

			// Rechecked every frame, so a resize switches between the normal and small paper image
			// and rect tables; width 960 counts as small.
			_isSmallLoading = Manager.Singleton.ScaledSize.width <= 960;

			// The splash timer runs only while the splash widget exists and is visible;
			// DeactivateSplash nulls the field, which ends this branch for good.
			if (_terga_splash != null && _terga_splash.Visible)
			{
				_splash_time_passed += theDelta;

				if (_splash_time_passed > _splash_time)
				{
					DeactivateSplash();
				}
			}

			_updateFormElementsVisible();
			_updateFormElementsValue();
		}

		#endregion // Widget internals


		#region Public interface

		public void StartShow(string levelName, bool isFirstTutorial)
		{
			_bSetLoadInfoVisible = true;
			_levelType = GameCore.getBundleLoader().GetLevelType(levelName);
			_levelName = levelName;
			// Next(31) returns 0 to 30, used by _updateText as the LF_Tip_ key suffix.
			_randomInt = _random.Next(31); // 31 картинок с советами из макетов
			_isStartup = (_levelType == BundleLoader.LevelType.LevelTypeStartup);
			_isLocation = (_levelType == BundleLoader.LevelType.LevelTypeLocation);
			_isArena = (_levelType == BundleLoader.LevelType.LevelTypeArena);
			// Comics mode is turned off on each show, so the regular back, logo, paper, text and
			// progress widgets are the ones shown.
			_isComics = false;

			_updateFormElementsVisible();
			_updateFormElementsValue();
		}

		public void StartProgress(string levelName, bool isFirstTutorial)
		{
			// Must be called so _updateProgress has bundles to measure; with a null list nothing
			// is stored and progress stays 0.
			_bundleInfos = GameCore.getBundleLoader().GetLevelBundles(levelName, isFirstTutorial);

			if (_bundleInfos == null)
			{
				_log.Error("{0}: _bundleInfos is null. \n", TypeName);
				return;
			}

			foreach (BundleLoader.BundleInfo bundle_info in _bundleInfos)
			{
				if (bundle_info == null)
					continue;

				try
				{
					bool error = true;

					// client_meta is loaded again for each bundle in the list.
					Storage.CStorageFolder meta_folder = ResourceLoader.loadData("client_meta", null, true, false);
					if (meta_folder != null)
					{
						var bundles = meta_folder
							.GetFolderMustPresent("meta")
							.GetFolderMustPresent("bundles");
						
						long size = 0;
						if (bundles != null)
						{
							Storage.CStorageFolder bundle_node = bundles.GetFolder(bundle_info.mName);
							
							if (bundle_node != null)
							{
								// Stays 0 when the bundles folder or this bundle's node is absent;
								// error then remains true and is logged below.
								size = bundle_node.GetItemAsInt64("size");
								error = false;
							}
						}

						// A null meta folder skips this, so that bundle gets no entry and adds
						// nothing to the total. A name already present makes Add throw, which the
						// catch logs, keeping the earlier size.
						_boudlesSizes.Add(bundle_info.mName, size);
					}

					if (error)
					{
						_log.Error("{0}: error while parsing client_meta.xml. BundleName {1}", TypeName, bundle_info.mName);
					}
				}
				catch (System.Exception ex)
				{
					_log.Error("{0}: error while parsing client_meta.xml. \n{1}\n", TypeName, ex.Message);
				}
			}
		}

		#endregion // Public interface


		#region Update elements

		private void _updateFormElementsVisible()
		{
			if(_fore_comics != null)
			{
				_fore_comics.Visible = _isComics;
			}
			if(_logo_comics != null)
			{
				_logo_comics.Visible = _isComics && !_isSmallLoading;
			}
			if(_progressBack_comics != null)
			{
				_progressBack_comics.Visible = _isComics;
			}
			if(_progress_comics != null)
			{
				_progress_comics.Visible = _isComics;
			}
			if(_paper_comics != null)
			{
				_paper_comics.Visible = _isComics;
			}
			if(_text_comics != null)
			{
				_text_comics.Visible = _isComics;
			}
			if(_text_comics_1 != null)
			{
				_text_comics_1.Visible = _isComics;
			}
			if(_text_comics_2 != null)
			{
				_text_comics_2.Visible = _isComics;
			}
			if(_text_comics_3 != null)
			{
				_text_comics_3.Visible = _isComics;
			}
			if(_text_comics_4 != null)
			{
				_text_comics_4.Visible = _isComics;
			}

			
			if(_back != null)
			{
				_back.Visible = !_isComics;
			}
			if(_logo != null)
			{
				_logo.Visible = !_isComics;
			}
			if(_paper != null)
			{
				_paper.Visible = !_isComics;
			}
			if(_text != null)
			{
				_text.Visible = !_isComics;
			}
			if(_progressBack != null)
			{
				_progressBack.Visible = !_isComics;
			}
			if(_progress != null)
			{
				_progress.Visible = !_isComics;
			}
			if (_version != null)
			{
				_version.Visible = true;
				_version.Text = VersionNumber.getVersionString();
			}
			// Shown only on Tegra 3 devices and only once; _splash_active lets SetLoadInfoVisible
			// tell whether the splash is still supposed to be up.
			if (!_splash_was_shown && _terga_splash != null && VideoChip.isTegra3)
			{
				_splash_was_shown = true;
				_splash_active = true;
				_terga_splash.Visible = true;
				_splash_time_passed = 0f;
			}

			// Runs last so the load-info flag overrides the paper, logo, progress and text
			// visibility set above.
			SetLoadInfoVisible(_bSetLoadInfoVisible);
		}

		private void _updateFormElementsValue()
		{
			_progressLoading	= _updateProgress();
			int index			= _updateIndex(_progressLoading);
			string backImageId	= _updateBackImage(index);
			string foreImageId	= _updateForeImage(index);
			string text			= _updateText(_progressLoading);

			// Saving the current version means later sessions of the same version get the
			// LF_LoadingTextSecond text instead of the first-run text.
			if (_progressLoading >= 0.95f && _isFirstLoading)
			{
				UnityEngine.PlayerPrefs.SetString(IsFirstLoadingName, VersionNumber.getVersionString());
				UnityEngine.PlayerPrefs.Save();
				_isFirstLoading = false;
			}

			ImageWidget		back		= _isComics ? null : _back;
			ImageWidget		fore		= _isComics ? _fore_comics : null;
			ProgressWidget	progress	= _isComics ? _progress_comics : _progress;
			RichTextWidget	textStr		= _isComics ? _text_comics : _text;

			if (back != null)
			{
				// An empty id leaves the current image in place; _updateForeImage always returns
				// empty, so the fore image is never replaced here. The widget is still resized to
				// its image every frame.
				if ((back.ImageId != backImageId) && (!string.IsNullOrEmpty(backImageId)))
				{
					back.ImageId = backImageId;
				}
				back.Height = back.Image.Height;
				back.Width  = back.Image.Width;
			}
			if (fore != null)
			{
				if ((fore.ImageId != foreImageId) && (!string.IsNullOrEmpty(foreImageId)))
				{
					fore.ImageId = foreImageId;
				}
				fore.Height = fore.Image.Height;
				fore.Width  = fore.Image.Width;
			}
			if ((progress != null))
			{
				progress.Value = _progressLoading;
				progress.Invalidate();
			}
			if ((textStr != null) && (textStr.Text != text) && (!string.IsNullOrEmpty(text)))
			{
				textStr.Text = text;
			}
			if (_isComics)
			{
				if(_paper_comics != null)
				{
					_paper_comics.ImageId = _isSmallLoading ? "loading/paper_small" : "loading/paper";
				}
				// Comics captions are set only when localisation has LF_Comics_1_1. Keys follow
				// LF_Comics_<page>_<box>, and box 4 is optional per page and hidden when its key
				// is missing.
				if (Common.TextManager.Singleton.IsText("LF_Comics_1_1"))
				{
					Geom2d.Rect[] _text_rects = _isSmallLoading ? text_comics_small_rects : text_comics_rects;

					if(_text_comics_1 != null)
					{
						_text_comics_1.Rect = _text_rects[(index - 1) * 4];
						_text_comics_1.Text = Common.TextManager.Singleton.ParseAndFormat("LF_Comics_" + index.ToString() + "_1");
					}

					if(_text_comics_2 != null)
					{
						_text_comics_2.Rect = _text_rects[(index - 1) * 4 + 1];
						_text_comics_2.Text = Common.TextManager.Singleton.ParseAndFormat("LF_Comics_" + index.ToString() + "_2");
					}

					if(_text_comics_3 != null)
					{
						_text_comics_3.Rect = _text_rects[(index - 1) * 4 + 2];
						_text_comics_3.Text = Common.TextManager.Singleton.ParseAndFormat("LF_Comics_" + index.ToString() + "_3");
					}

					if(_text_comics_4 != null)
					{
						if(Common.TextManager.Singleton.IsText("LF_Comics_" + index.ToString() + "_4"))
						{
							_text_comics_4.Rect = _text_rects[(index - 1) * 4 + 3];
							_text_comics_4.Text = Common.TextManager.Singleton.ParseAndFormat("LF_Comics_" + index.ToString() + "_4");
							_text_comics_4.Visible = true;
						}
						else
						{
							_text_comics_4.Visible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Weights each bundle by its byte size. With sizes 100 and 300 at progress 1.0 and 0.5,
		/// current is 100+150=250 of 400, giving 0.625. A total of 0 yields 0, and the result is
		/// clamped to 0..1.
		/// </summary>
		private float _updateProgress()
		{
			float progress = 0f;

			long totalSize = 0;
			long currentSize = 0;

			if (_bundleInfos != null && _boudlesSizes != null)
			{
				foreach (BundleLoader.BundleInfo bundle in _bundleInfos)
				{
					long bundleSize = 0;
					float bundleLoadProgress = 0f;

					if(bundle.mName != null)
					{
						bundleLoadProgress = GameCore.getBundleLoader()._assetsLoader.GetBundleLoadProgress(bundle.mName);
						// A bundle without a stored size leaves bundleSize at 0, so it adds to
						// neither total.
						_boudlesSizes.TryGetValue(bundle.mName, out bundleSize);
					}

					totalSize += bundleSize;
					currentSize += (long)(bundleSize * bundleLoadProgress);
				}

				progress = (totalSize > 0) ? (float)currentSize / (float)totalSize : 0;
				progress = UnityEngine.Mathf.Min(progress, 1f);
				progress = UnityEngine.Mathf.Max(progress, 0f);
			}

			return progress;
		}

		/// <summary>
		/// Picks the last threshold exceeded: 0.6 passes 0 and 0.5 but not 0.8, so the page is 2.
		/// Progress 0 exceeds none and keeps the default 1.
		/// </summary>
		private int _updateIndex(float completedRatio)
		{
			int index = 1;
			for(int i = 0; i < 3; ++i)
			{
				if(completedRatio > _progressComics[i])
				{
					index = i + 1;
				}
			}
			return index;
		}

		/// <summary>
		/// Builds the id from a base per level type, an optional current-event suffix outside
		/// startup, and a final "_android". Startup gives "loading/back_android". A location during
		/// an event gives "textures/interface/loading/back_location_&lt;event&gt;_android".
		/// </summary>
		private string _updateBackImage(int index)
		{
			string backImageId = string.Empty;

			if (_isStartup)
			{
				backImageId = "loading/back";
			}
			else if (_isLocation)
			{
				backImageId = "textures/interface/loading/back_location";
			}
			else if (_isArena)
			{
				backImageId = "textures/interface/loading/back_battle";
			}
			else
			{
				backImageId = "textures/interface/loading/back_location";
			}

			if (!_isStartup && (_session != null) && (_session.currentEvent != SharedTypes.EventType.None))
			{
				backImageId += string.Format("_{0}", _session.currentEvent);
			}
			backImageId += "_android";

			return backImageId;
		}

		private string _updateForeImage(int index)
		{
			string foreImageId = string.Empty;

			return foreImageId;
		}

		/// <summary>
		/// Below 0.99 the phrase index is (int)(ratio*6), so 0.5 picks LF_Phrase_3 and the highest
		/// reachable is 5. At 0.99 or more the level-specific LF_F_&lt;levelName&gt; text is used.
		/// </summary>
		private string _updateText(float completedRatio)
		{
			string text = string.Empty;
			if (completedRatio < 0.99f)
			{
				if (_isStartup)
				{
					// If LF_LoadingTextFirst is missing from localisation, startup text stays
					// empty and the widget keeps its previous text.
					if (Common.TextManager.Singleton.IsText("LF_LoadingTextFirst"))
					{
						if (_isFirstLoading)
						{
							text = Common.TextManager.Singleton.ParseAndFormat("LF_LoadingTextFirst", "LF_PleaseWait_Android", "LF_Phrase_" + (int)(completedRatio * 6));
						}
						else
						{
							text = Common.TextManager.Singleton.ParseAndFormat("LF_LoadingTextSecond", "LF_Phrase_" + (int)(completedRatio * 6));
						}
					}
				}
				else
				{
					if (Common.TextManager.Singleton.IsText("LF_LoadingTextSecond"))
					{
						text = Common.TextManager.Singleton.ParseAndFormat("LF_LoadingTextSecond", "LF_Tip_" + _randomInt.ToString());
					}
				}
			}
			else
			{
				string keyF = "LF_F_" + _levelName;
				text = Common.TextManager.Singleton.ParseAndFormat(keyF);
			}

			return text;
		}

		/// <summary>
		/// The flag is stored even while the form is hidden; the widgets are updated only when it
		/// is visible and are applied again on the next _updateFormElementsVisible.
		/// </summary>
		public void SetLoadInfoVisible(bool bVisible)
		{
			_bSetLoadInfoVisible = bVisible;

			if (Visible)
			{
				_paper.Visible		= bVisible;
				_logo.Visible		= bVisible;
				_progress.Visible	= bVisible;
				_progressBack.Visible= bVisible;
				_text.Visible		= bVisible;
				// The splash is removed here unless it is still active and within its time, so it
				// always gets its full splash_time when shown.
				if (!_splash_active || _splash_time_passed > _splash_time)
					DeactivateSplash();
			}
		}

		private void DeactivateSplash()
		{
			if (_terga_splash != null)
			{
				// Removing the child and nulling the field makes every later splash check in this
				// form skip.
				RemoveChild(_terga_splash);
				_terga_splash = null;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			updateLogo();
		}

		/// <summary>
		/// Key presses are ignored by this form, and the base handler is not called.
		/// </summary>
		public override void KeyDown(UnityEngine.KeyCode key)
		{

		}

		public void updateLogo()
		{
			// Only Korean swaps the logo; other languages keep the logo image already set.
			if (GameCore.gameLanguage == "ko")
			{
				_logo.ImageId = "loading/logo_korean";
			}
		}

		#endregion // Update elements
	}

} // namespace Gui
