/*
 * Tracks players in creation order, all parented under the core's Players transform, and treats
 * the first one as MainPlayer. Players is created in AwakeManager, so that must run before any
 * player is added. New players are named from the current count.
 */
using System.Collections.Generic;
using UnityEngine;
using ZalvaTor.World;

namespace ZalvaTor.Core.Managers {
    public class WorldManager : Manager<WorldManager> {
        public Player playerPrefab;
        public List<Player> Players { get; private set; }
        public Player MainPlayer { get { return Players.Count > 0 ? Players[0] : null; } }

        public Transform PlayersTransform { get { return AwesomeCore.GetTransform(CoreTransforms.Players); } }

        protected override void AwakeManager() {
            Players = new List<Player>();
        }

        public T AddPlayer<T>(Transform spawnPoint) where T : Player {
            T player = AddPlayer<T>();
            player.transform.position = spawnPoint.position;
            player.transform.rotation = spawnPoint.rotation;

            return player;
        }

        public T AddPlayer<T>() where T : Player {
            // With two players already listed, the new object is named "Player3".
            GameObject playerInstance = new GameObject("Player" + (Players.Count + 1));
            playerInstance.transform.parent = PlayersTransform;
            // The spawn-point overload overwrites this zero position, and the rotation, after
            // creation.
            playerInstance.transform.position = Vector3.zero;

            T player = playerInstance.AddComponent<T>();
            Players.Add(player);

            return player;
        }

        public Player CreateDefaultPlayer(Transform spawnPoint) {
            if(spawnPoint == null) {
                Debug.LogWarning("Unable to spawn player because the provided spawn point is null.");
                return null;
            }

            // Cloning the prefab at the spawn point, instead of adding a bare component, keeps the
            // prefab's own setup.
            Player player = (Player) Instantiate(playerPrefab, spawnPoint.position, spawnPoint.rotation);
            player.name = "Player" + (Players.Count + 1);
            player.transform.parent = PlayersTransform;
            Players.Add(player);

            return player;
        }

        public Player GetPlayer<T>(int index) where T : Player {
            // An index past the last player returns null, and the cast throws InvalidCastException
            // when the stored player is not a T, even though the result is typed as Player.
            if(index > Players.Count - 1) {
                return null;
            } else {
                return (T) Players[index];
            }
        }
    }    
}
