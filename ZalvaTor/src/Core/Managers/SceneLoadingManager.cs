/*
 * Runs in the loading scene. It unloads unused assets, then a coroutine waits half a second and
 * loads AwesomeCore.PendingScene asynchronously, or fallbackScene when that is null or empty. It
 * drives the progress bar until the load is done.
 */
using System.Collections;

using UnityEngine;

using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;

namespace ZalvaTor.Core.Managers {
    public class SceneLoadingManager : MonoBehaviour {
		public  Bar progressBar;
        public  string fallbackScene = "MainMenu";

        private void Awake() {
            progressBar.Progress = 0f;
            Resources.UnloadUnusedAssets();
            StartCoroutine(UpdateLevelLoading());
        }

        private IEnumerator UpdateLevelLoading() {
            // Little bug with LoadLevelAsync - this will fix the problem
            yield return new WaitForSeconds(0.5f);

            string pendingScene = AwesomeCore.PendingScene;
            if(pendingScene == null || pendingScene.Length == 0) {
                Debug.LogError("Pending scene not set! Loading fallback scene \"" + fallbackScene + "\"...");
                pendingScene = fallbackScene;
            }

			AsyncOperation async = Application.LoadLevelAsync(pendingScene);

			while (!async.isDone) {
                // For "TheCity" the bar is capped at a quarter, so full stream progress shows as
                // 0.25 until the final assignment below sets it to 1.
                float maxProgress = pendingScene == "TheCity" ? 0.25f : 1f;
                progressBar.Progress = maxProgress * Application.GetStreamProgressForLevel(pendingScene);
				yield return null;
			}

            // The bar is set to full after the loop, since the scaled stream progress may not have
            // reached 1.
            progressBar.Progress = 1f;
		}
    }
}
