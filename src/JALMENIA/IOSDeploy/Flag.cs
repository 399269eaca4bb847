/*
 * Serializable name-and-type pair whose IsOpen flag starts true.
 */
using UnityEngine;

namespace JALMENIA.IOSDeploy {
	[System.Serializable]
	public class Flag   {
		public string Name;
		public FlagType Type;
		public bool IsOpen = true;
	}
}
