/*
 * Provides static entry points that fetch assets from the library assigned to the AssetManager
 * instance. When no library is assigned, they log a warning and return null.
 */
using ZalvaTor.Core.Managers;
using UnityEngine;

namespace ZalvaTor.Core.Asset {
    public class AssetManager : Manager<AssetManager> {
        public AssetLibrary Library;

        public static T GetAsset<T>(string sectionName, string assetName) where T : UnityEngine.Object {
            return AssetManager.GetAsset(sectionName, assetName) as T;
        }

        public static Object GetAsset(string sectionName, string assetName) {
            AssetLibrary library = AssetManager.Instance.Library;
            if(library == null) {
				Debug.LogWarning("AssetLibrary not set for AssetManager.");
                return null;
            }

            return library.GetAsset(sectionName, assetName);
        }
    }
}
