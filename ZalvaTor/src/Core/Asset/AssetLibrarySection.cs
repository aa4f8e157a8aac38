using System.Collections.Generic;
using UnityEngine;

namespace ZalvaTor.Core.Asset {
    /// <summary>
    /// One named group of entries inside an AssetLibrary.
    /// </summary>
    public class AssetLibrarySection : ScriptableObject {
        public List<AssetLibraryEntry> Entries = new List<AssetLibraryEntry>();

        /// <summary>
        /// Built once on first use; later edits to Entries are not picked up.
        /// </summary>
        private Dictionary<string, Object> entryHash;

        /// <summary>
        /// Returns the asset of the given name contained in this section.
        /// </summary>
        /// <param name="assetName">Name of the asset to return.</param>
        public Object GetAsset(string assetName) {
            EnsureHashExists();

            if(!entryHash.ContainsKey(assetName)) {
                Debug.LogWarning("Can't find asset \"" + assetName + "\" in " + name + ".");
                return null;
            }

            return entryHash[assetName];
        }

        /// <summary>
        /// Makes sure that the entry hash exists.
        /// </summary>
        public void EnsureHashExists() {
            if(entryHash != null) {
                return;
            }

            entryHash = new Dictionary<string, Object>();
            foreach(AssetLibraryEntry entry in Entries) {
                // The indexer is used, so with duplicate names the later entry wins rather than
                // throwing.
                entryHash[entry.Name] = entry.Asset;
            }
        }

    }
}
