/*
 * Manager holding shared sounds and particle effects for wood breaking, car explosions and prop
 * hits.
 */
using System.Collections.Generic;
using ZalvaTor.Core.Managers;
using UnityEngine;

namespace OpenCity.Gameplay
{
    public class EffectManager : Manager<EffectManager>
    {
        public List<AudioClip> WoodBreakingSounds;
        public ParticleSystem WoodBreakEffect;
        public ParticleSystem CarExplosionEffect;

        public AudioClip PropHitSound;
    }
}
