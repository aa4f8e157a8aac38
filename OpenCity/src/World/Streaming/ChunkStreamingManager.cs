using System.Collections.Generic;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Mission;
using OpenCity.World.Streaming.Level;
using UnityEngine;

namespace OpenCity.World.Streaming
{
    /// <summary>
    /// Reads the mission's level when it wakes, puts the level's chunks into the scene and tells
    /// OnChunksLoaded once, from its first update after they are in.
    /// </summary>
    public class ChunkStreamingManager : Manager<ChunkStreamingManager>
    {
        public delegate void ChunksLoadedHandler();

        public event ChunksLoadedHandler OnChunksLoaded;

        /// <summary>
        /// Chunk prefabs, found by the names the level text uses.
        /// </summary>
        public List<GameObject> ChunkPrefabs = new List<GameObject>();

        public ChunkLevel Level { get; private set; }

        private bool chunksLoadedRaised;

        protected override void AwakeManager()
        {
            Level = new ChunkLevel(MissionManager.Mission.Level.text);
            LoadChunks();
        }

        private void LoadChunks()
        {
            for (int row = 0; row < Level.Rows.Count; row++)
            {
                string[] names = Level.Rows[row];
                for (int column = 0; column < names.Length; column++)
                {
                    if (names[column] == ".")
                        continue;

                    GameObject prefab = ChunkPrefabs.Find(chunk => chunk.name == names[column]);
                    if (prefab == null)
                    {
                        Debug.LogWarning("Chunk \"" + names[column] + "\" not found.");
                        continue;
                    }

                    Vector3 position = Level.GetWorldPosition(new Vector2(column, row));
                    GameObject chunk = (GameObject)Instantiate(prefab, position, Quaternion.identity);
                    chunk.transform.parent = transform;
                }
            }
        }

        protected override void UpdateManager()
        {
            if (chunksLoadedRaised)
                return;

            chunksLoadedRaised = true;
            if (OnChunksLoaded != null)
                OnChunksLoaded();
        }
    }
}
