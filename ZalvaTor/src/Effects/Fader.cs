/*
 * Fades a GameObject by writing one alpha value to its SpriteRenderer color and to every material
 * of its MeshRenderer, moving between MinAlpha and MaxAlpha. FadeIn, FadeOut and Pulsate each stop
 * any running fade and start one coroutine, whose handle in coroutine makes IsFading true until it
 * ends. On enable, enableAction picks which of them starts. When a fade ends, the matching
 * callback fires, and after a fade out or a pulse, fadeOutAction may disable or destroy the
 * object.
 */
using System.Collections;
using ZalvaTor.Core.Managers;
using ZalvaTor.Tools;
using UnityEngine;

namespace ZalvaTor.Effects
{
	public class Fader : MonoBehaviour
	{
		#region Fields

		public enum StateAction
		{
			None,

			FadeIn,

			FadeOut,

			Pulsate
		}

		public enum FadeOutAction
		{
			None,
			Disable,
			Destroy
		}

		/// <summary>
		/// Ignore fades between 0 and 1; MinAlpha or MaxAlpha takes the renderer's starting alpha
		/// as the low or the high end instead.
		/// </summary>
		public enum StartingAlphaHandling
		{
			Ignore,

			MinAlpha,

			MaxAlpha
		}

		public delegate void FadeFinishedHandler( Fader sender );

		/// <summary>
		/// Time in seconds to get from the start alpha to the end alpha for the given action
		/// </summary>
		public float fadeTime = 1;
		public float fadeDelay = 0;

		public StartingAlphaHandling startingAlpha = StartingAlphaHandling.Ignore;
		public StateAction enableAction;
		public FadeOutAction fadeOutAction = FadeOutAction.None;

		private Coroutine coroutine;

		private bool initialized = false;

		private SpriteRenderer spriteRenderer;
		private MeshRenderer meshRenderer;

		private float alpha; 

		public FadeFinishedHandler OnFadeInFinished;
		public FadeFinishedHandler OnFadeOutFinished;
		public FadeFinishedHandler OnPulsateFinished;

		#endregion

		#region Properties

		public bool IsFading { get { return coroutine != null; } }

		public float Alpha
		{
			get { return alpha; }
			set { SetAlpha( value ); }
		}

		public float MinAlpha { get; private set; }
		public float MaxAlpha { get; private set; }

		#endregion

		#region Monobehaviour Methods

		/// <summary>
		/// Reads the starting alpha from the mesh material first, then from the sprite, and uses 1
		/// when neither exists. With MaxAlpha handling and a starting alpha of 0.6, the range
		/// becomes 0 to 0.6; with MinAlpha handling it becomes 0.6 to 1.
		/// </summary>
		private void Initialize( )
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
			meshRenderer = GetComponent<MeshRenderer>();

			float currentAlpha = 1;

			// We will use the material's initial color as alpha indication
			if( meshRenderer )
				currentAlpha = meshRenderer.material.color.a;
			else if( spriteRenderer )
				currentAlpha = spriteRenderer.color.a;

			if( startingAlpha != StartingAlphaHandling.Ignore )
			{
				MinAlpha = startingAlpha == StartingAlphaHandling.MinAlpha ? Mathf.Clamp( currentAlpha, 0, 1 ) : 0;
				MaxAlpha = startingAlpha == StartingAlphaHandling.MaxAlpha ? Mathf.Clamp( currentAlpha, MinAlpha, 1 ) : 1;
			}
			else
			{
				MinAlpha = 0;
				MaxAlpha = 1;
			}
			initialized = true;
		}

		private void Awake( )
		{
			Initialize();
		}

		private void OnEnable( )
		{
			if( !initialized )
				Initialize();

			// Only do something if we're not already fading in or out.
			if( !IsFading && enableAction == StateAction.FadeIn )
			{
				Alpha = MinAlpha;
				FadeIn();
			}
			else if( !IsFading && enableAction == StateAction.FadeOut )
			{
				Alpha = MaxAlpha;
				FadeOut();
			}
			else if( !IsFading && enableAction == StateAction.Pulsate )
			{
				Alpha = MinAlpha;
				Pulsate( fadeTime, 2f, false, false );
			}
			// If we are currently fading in or out, reset alpha to the minimum and drop the fade.
			else if( IsFading )
			{
				Alpha = MinAlpha;
				coroutine = null;
			}
		}

		[ContextMenu( "Fade in" )]
		public void FadeIn( )
		{
			FadeIn( fadeTime );
		}

		public void FadeIn( float fadeInTime )
		{
			if( IsFading )
				Stop();

			coroutine = StartCoroutine( UpdateFade( MinAlpha, MaxAlpha, fadeInTime ) );
		}

		[ContextMenu( "Fade out" )]
		public void FadeOut( )
		{
			FadeOut( fadeTime );
		}

		public void FadeOut( float fadeOutTime )
		{
			if( IsFading )
				Stop();

			coroutine = StartCoroutine( UpdateFade( MaxAlpha, MinAlpha, fadeOutTime ) );
		}

		/// <summary>
		/// Waits fadeDelay first and times the fade from after the wait, moving alpha linearly:
		/// going from 0 to 1 over 2 seconds, 0.5 seconds in gives 0.25. The loop stops short of
		/// fadeTime, so the end value is set explicitly afterwards.
		/// </summary>
		private IEnumerator UpdateFade( float startingAlpha, float endAlpha, float fadeTime )
		{
			Alpha = startingAlpha;
			yield return new WaitForSeconds( fadeDelay );

			float t;
			float tStartTime = Time.time;
			float span = endAlpha - startingAlpha;

			while( ( t = Time.time - tStartTime ) < fadeTime )
			{
				float p = t / fadeTime;
				float val = startingAlpha + p * span;
				Alpha = Mathf.Clamp( val, 0, MaxAlpha );
				yield return null;
			}

			Alpha = endAlpha;
			coroutine = null;

			// The direction picks the callback; equal start and end values, as when MinAlpha
			// equals MaxAlpha, count as a fade out.
			if( startingAlpha < endAlpha )
			{
				if( OnFadeInFinished != null )
					OnFadeInFinished( this );
			}
			else if( OnFadeOutFinished != null )
				OnFadeOutFinished( this );

			// Only a fade out ends in the fade-out action.
			if( startingAlpha < endAlpha )
				yield break;

			if( fadeOutAction == FadeOutAction.Disable )
				gameObject.SetActive( false );

			if( fadeOutAction == FadeOutAction.Destroy )
				Destroy( gameObject );
		}

		[ContextMenu( "Pulsate" )]
		private void PulsateTest( )
		{
			Pulsate( 4, 1, true, true );
		}

		/// <summary>
		/// An inactive object cannot run a coroutine, so the call returns after stopping any fade.
		/// </summary>
		public void Pulsate( float duration, float speed, bool startVisible, bool endVisible )
		{
			if( IsFading )
				Stop();

			if( !gameObject.activeInHierarchy )
				return;
			coroutine = StartCoroutine( UpdatePulsate( duration, speed, startVisible, endVisible ) );
		}

		/// <summary>
		/// Alpha follows the absolute cosine when starting visible and the absolute sine otherwise,
		/// over a phase of tReq radians that grows by speed per second. tReq is the largest whole
		/// multiple of π within duration × speed, plus π/2 when start and end visibility differ.
		/// For the test call (4, 1, true, true), tEnd is 4 and tReq is π: one dip from visible to
		/// invisible and back, lasting about 3.14 seconds.
		/// </summary>
		private IEnumerator UpdatePulsate( float duration, float speed, bool startVisible, bool endVisible )
		{
			float tCurrent = 0;
			float tEnd = duration * speed;

			float tReq = Mathf.FloorToInt( tEnd / Mathf.PI ) * Mathf.PI;

			if( ( startVisible && !endVisible ) || ( !startVisible && endVisible ) )
				tReq += 90 * Mathf.Deg2Rad;

			while( tCurrent < tReq )
			{
				tCurrent += Time.deltaTime * speed;
				float diff = MaxAlpha - MinAlpha;

				Alpha = MinAlpha + Mathf.Abs( startVisible ? Mathf.Cos( tCurrent ) : Mathf.Sin( tCurrent ) ) * diff;
				yield return null;
			}

			if( endVisible )
				Alpha = MaxAlpha;
			else
				Alpha = MinAlpha;

			coroutine = null;

			if( OnPulsateFinished != null )
				OnPulsateFinished( this );

			// Unlike UpdateFade, this runs the fade-out action after every pulse, whatever its
			// ending visibility.
			if( fadeOutAction == FadeOutAction.Disable )
				gameObject.SetActive( false );

			if( fadeOutAction == FadeOutAction.Destroy )
				Destroy( gameObject );
		}

		/// <summary>
		/// Initializes on demand, so Alpha can be set before Awake has run, as on an object that
		/// has never been active.
		/// </summary>
		private void SetAlpha( float alpha )
		{
			if( !initialized )
				Initialize();

			this.alpha = alpha;
			if( spriteRenderer )
			{
				Color col = spriteRenderer.color;
				col.a = Alpha;
				spriteRenderer.color = col;
			}

			if( meshRenderer )
			{
				foreach( Material mat in meshRenderer.materials )
				{
					Color matColor = mat.color;
					matColor.a = Alpha;
					mat.color = matColor;
				}
			}
		}

		/// <summary>
		/// StopAllCoroutines ends every coroutine on this component, not only the current fade.
		/// </summary>
		public void Stop( )
		{
			StopAllCoroutines();

			coroutine = null;
		}

		#endregion
	}
}
