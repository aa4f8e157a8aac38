/*
 * Empty class with only a parameterless constructor and no state.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;

namespace AssemblyCSharpfirstpass {
    public class CameraManager {
	
		public CameraManager () {
		}
	}
}
