/*
 * Plays sound effects through this object's own AudioSource and through pooled "channel" sources.
 * OnSceneChanged copies the saved on/off setting into the global listener volume, resets the
 * channel bookkeeping and registers an AudioSource template with the pooling manager.
 * PlayAudioOnChannel takes a pooled copy of that template, tracks it in a linked list and starts
 * it. Each frame, UpdateManager hands every tracked source that has stopped playing back to the
 * pool. List nodes freed this way are kept on a stack and reused for later channels.
 */
using UnityEngine;
using System.Collections.Generic;
using ZalvaTor.Core.Pooling;
using ZalvaTor.Core.Managers;

namespace ZalvaTor.Audio {
    /// <summary>
    /// RequireComponent guarantees that the legacy audio shortcut read in OnSceneChanged finds a
    /// source on this object.
    /// </summary>
    [RequireComponent (typeof(AudioSource))]
    public class AudioManager : Manager<AudioManager> {

        #region Sounds
        
        public AudioClip soundButton ;

        #endregion

        private LinkedList<AudioSource> audioSources = new LinkedList<AudioSource>();
        private Stack<LinkedListNode<AudioSource>> emptyNodes;
        private GameObject audioSourcePrefab;
        public AudioSource AudioSource { get; private set; }

        public bool SoundEnabled {
            // The default of 1 means sound counts as enabled when nothing has been saved yet.
            get { return PlayerPrefs.GetInt("SoundEnabled", 1) == 1; }
            set { SetSoundEnabled(value); }
        }

        public float Volume {
            get { return AudioListener.volume; }
            // AudioListener.volume is global, so this affects every source; an input of 1.5
            // becomes 1 and -0.2 becomes 0.
            set { AudioListener.volume = Mathf.Clamp(value, 0f, 1f); }
        }

        override public void OnSceneChanged() {
            AudioSource = audio;
            Volume = SoundEnabled ? 1f : 0f;

            emptyNodes = new Stack<LinkedListNode<AudioSource>>();
            audioSources = new LinkedList<AudioSource>();

            PoolingManager poolingManager = PoolingManager.Instance;
            // The template is only created and registered when a pooling manager exists.
            if(poolingManager != null) {
                audioSourcePrefab = new GameObject("AudioSource");
                audioSourcePrefab.AddComponent<AudioSource>();
                audioSourcePrefab.transform.parent = transform;
                poolingManager.RegisterPrefab(audioSourcePrefab, 10, false);
            }
        }

        protected override void UpdateManager() {
            LinkedListNode<AudioSource> next;
            for(LinkedListNode<AudioSource> node = audioSources.First; node != null; node = next) {
                // Next is read before disposing because LinkedList.Remove detaches the node and
                // leaves its Next as null.
                next = node.Next;
                if(!node.Value.isPlaying) {
                    DisposeAudioSourceNode(node);
                }
            }
        }

        public void SetSoundEnabled(bool enabled) {
            PlayerPrefs.SetInt("SoundEnabled", enabled ? 1 : 0);
            Volume = enabled ? 1f : 0f;
        }

        public void Play(AudioClip clip, bool loop = false) {
            if(!loop) {
                // PlayOneShot lets one-shot clips overlap on the shared source, while the looping
                // branch replaces whatever clip that source held.
                AudioSource.PlayOneShot(clip);
            }else{
                AudioSource.clip = clip;
                AudioSource.loop = true;
                AudioSource.Play();
            }
        }

        public AudioSource PlayAudioOnChannel(AudioClip clip, bool loop) {
            PoolingManager poolingManager = PoolingManager.Instance;
            GameObject instance       = poolingManager.GetInstance(audioSourcePrefab);
            AudioSource instanceSource = instance.audio;

            LinkedListNode<AudioSource> node = null;
            // A node left over from a finished channel is reused instead of allocating a new one.
            if(emptyNodes.Count > 0) {
                node = emptyNodes.Pop();
                node.Value = instanceSource;
            }else{
                node = new LinkedListNode<AudioSource>(instanceSource);
            }
            audioSources.AddLast(node);

            instanceSource.clip   = clip;
            instanceSource.loop   = loop;

            instanceSource.Play();

            return instanceSource;
        }

        private void DisposeAudioSourceNode(LinkedListNode<AudioSource> node) {
            // The node goes onto the stack so the next PlayAudioOnChannel call can reuse it.
            audioSources.Remove(node);
            emptyNodes.Push(node);

            PoolingManager poolingManager = PoolingManager.Instance;
            poolingManager.Dispose(node.Value.gameObject);
        }

    }
}
