/*
 * Start-screen menu. Play loads the "LoadingTheCity" level, Escape quits, and each time the menu
 * is enabled it plays `cameraAnimation` on the main camera. The sound button is declared but not
 * subscribed here.
 */
using UnityEngine;
using ZalvaTor.Gui.Components;
using ZalvaTor.Core.Managers;
using ZalvaTor.Core;

namespace ZalvaTor.Gui.Menu {
	
	public class MainMenu : Menu {
		
		public AnimationClip cameraAnimation;
		public Button buttonToggleSound, buttonPlay, buttonMoreGames;
		
		void Awake() {
			buttonPlay.OnClicked += OnPlayClicked;
			buttonMoreGames.OnClicked += OnMoreGamesClicked;
		}
		
		void Update() {
			// Polled every frame while the menu object is active, so Escape quits only while this
			// menu is showing.
			if(UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
				AwesomeCore.Quit();
			}
		}
		
		/// <summary>
		/// Runs on every activation, including a return from a menu above it. It assumes the main
		/// camera has an `Animation` component.
		/// </summary>
		void OnEnable() {	
			GameManager gameManager = GameManager.Instance;
			Camera cam = gameManager.MainCamera;
			Animation animation = cam.GetComponent<Animation>();
			animation.clip = cameraAnimation;
			animation.Play();
		}
		
		void Start() {
		}

		void OnPlayClicked(GuiComponent sender) {
			AwesomeCore core = AwesomeCore.Instance;
			core.LoadLevel("LoadingTheCity");
		}

		void OnMoreGamesClicked(GuiComponent sender) {

		}
		
	}
	
}
