/*
 * Looks up assets by section name and then by asset name. Sections are indexed by their object
 * name in a dictionary built on the first lookup. AssetLibraryEntry pairs a lookup name with an
 * asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalvaTor.Core.Asset {
    public class AssetLibrary : ScriptableObject {
        public List<AssetLibrarySection> Sections = new List<AssetLibrarySection>();
        private Dictionary<string, AssetLibrarySection> sectionHash;

        public Object GetAsset(string sectionName, string assetName) {
            EnsureHashExists();
            // An unknown section name logs a warning and returns null instead of throwing.
            if(!sectionHash.ContainsKey(sectionName)) {
				Debug.LogWarning("Asset section \"" + sectionName + "\" not found.");
                return null;
            }

            AssetLibrarySection section = sectionHash[sectionName];
            return section.GetAsset(assetName);
        }

        public T GetAsset<T>(string sectionName, string assetName) where T : Object {
            // The as cast returns null both when nothing is found and when the asset is not a T.
            return GetAsset(sectionName, assetName) as T;
        }

        private void EnsureHashExists() {
            // The hash is built only once, so sections added to the Sections list after the first
            // lookup are not found.
            if(sectionHash == null) {
                ConstructSectionHash();
            }
        }

        private void ConstructSectionHash() {
            sectionHash = new Dictionary<string, AssetLibrarySection>();

            foreach(AssetLibrarySection section in Sections) {
                // Dictionary.Add throws ArgumentException if two sections share a name.
                sectionHash.Add(section.name, section);
            }
        }
    }

    [System.Serializable]
    public class AssetLibraryEntry {
        /// <summary>
        /// The name used to locate the asset in the asset library.
        /// </summary>
        public string Name;

        /// <summary>
        /// The asset.
        /// </summary>
        public Object Asset;
    }
}
