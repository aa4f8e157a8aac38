/*
 * Main menu screen. Awake wires the buttons to menu switches, external store pages and the
 * more-games ad, and shows the more-games button only when AdManager reports it enabled. Each time
 * the menu is enabled, it plays CameraAnimation on the main camera, shows the main-menu ad, and
 * either slides the promo panel in or hides it. Escape quits through one of two routes, chosen by
 * the ad flags.
 */
using System.Collections;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Menu;
using OpenCity.Gui.Menus.Garage;
using OpenCity.Management;
using UnityEngine;

namespace OpenCity.Gui.Menus
{
    public class OcMainMenu : Menu
    {
        public AnimationClip CameraAnimation;

        public Button ButtonQuickGame;
        public Button ButtonMoreGames;
        public Button ButtonMyCars;
        public Button ButtonMissions;

        public GuiComponent PromoRoot;
        public Button ButtonPromoHeli;
        public Button ButtonPromoDino;
        public Button ButtonPromoBus;

        public Mission QuickGameMission;

        public float PromoAnimationSpeed = 4f;
        private readonly Vector3 promoEndPosition = new Vector3(0, -5, 0);

        private void Awake()
        {
            // attach listeners
            ButtonQuickGame.OnClicked += OnQuickGameClicked;
            ButtonMoreGames.OnClicked += OnMoreGamesClicked;
            ButtonMyCars.OnClicked += OnMyCarsClicked;
            ButtonMissions.OnClicked += OnMissionsClicked;

            ButtonPromoHeli.OnClicked += OnPromoHeliClicked;
            ButtonPromoDino.OnClicked += OnPromoDinoClicked;
            ButtonPromoBus.OnClicked += OnPromoBusClicked;

            // show more games only if enabled
            ButtonMoreGames.gameObject.SetActive(AdManager.Instance.GmgEnabled);
        }

        /// <summary>
        /// Each promo button opens a store page through Application.OpenURL.
        /// </summary>
        private void OnPromoHeliClicked(GuiComponent sender)
        {
            Application.OpenURL("market://details?id=com.example.heligame&referrer=cp.bankrobber");
        }

        private void OnPromoDinoClicked(GuiComponent sender)
        {
            Application.OpenURL("market://details?id=com.example.dinogame&referrer=cp.bankrobber");
        }

        private void OnPromoBusClicked(GuiComponent sender)
        {
            Application.OpenURL("market://details?id=com.example.busgame&referrer=cp.bankrobber");
        }

        private void Update()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                // When both ads and more-games are enabled, quitting goes through
                // SimpleAPI.QuitGame; otherwise the core quits directly.
                if (AdManager.Instance.AdsEnabled && AdManager.Instance.GmgEnabled)
                {
                    SimpleAPI.QuitGame();
                }
                else
                {
                    ZalvaTor.Core.AwesomeCore.Quit();
                }
            }
        }

        private void OnEnable()
        {
            var cam = Camera.main;
            // Needs an Animation component on the main camera; GarageMenu stops this clip when it
            // is stacked.
            var anim = cam.GetComponent<Animation>();
            anim.clip = CameraAnimation;
            anim.Play();

            // map crosspromos
            if (AdManager.Instance.CrossPromotionsEnabled)
                AnimatePromos();
            else
                PromoRoot.gameObject.SetActive(false);

            AdManager.Instance.ShowMainMenuAd();
        }

        private void AnimatePromos()
        {
            // almost drop the ads down
            StartCoroutine(UpdatePromoAnimation());
        }

        private IEnumerator UpdatePromoAnimation()
        {
            // The panel starts one bounds height below its current local position and eases toward
            // promoEndPosition.
            var promoBounds = PromoRoot.Bounds;
            var startPos = PromoRoot.transform.localPosition;
            startPos.y -= promoBounds.size.y;

            var progress = 0f;

            // progress closes Time.deltaTime*PromoAnimationSpeed of its remaining gap each frame,
            // and Mathf.Lerp caps that at the whole gap. At speed 4 with 0.02 s frames that is 8%,
            // giving 0.08, then 0.1536, and about 56 frames to pass 0.99. The loop stops there,
            // leaving the panel 99% of the way rather than exactly at promoEndPosition.
            while (progress < 0.99f)
            {
                // lerp - slerp is not needed
                progress = Mathf.Lerp(progress, 1f, Time.deltaTime*PromoAnimationSpeed);
                PromoRoot.transform.localPosition = Vector3.Lerp(startPos, promoEndPosition, progress);
                yield return null;
            }
        }

        private void OnQuickGameClicked(GuiComponent sender)
        {
            MenuManager.Instance.ActivateMenu<QuickGameMenu>();
        }

        private void OnMoreGamesClicked(GuiComponent sender)
        {
            AdManager.Instance.ShowMoreGames();
        }

        private void OnMyCarsClicked(GuiComponent sender)
        {
            var menuManager = MenuManager.Instance;
            menuManager.ActivateMenu<GarageMenu>();
        }

        private void OnMissionsClicked(GuiComponent sender)
        {
            var menuManager = MenuManager.Instance;
            menuManager.ActivateMenu<MissionSelectMenu>();
        }
    }
}
