/*
 * Serializable iOS library entry whose Name is recomputed from Type by ISD_LibHandler on every
 * read.
 */
using UnityEngine;


namespace JALMENIA.IOSDeploy {
	[System.Serializable]
	public class Lib   {

		public bool IsOpen = false;

		public iOSLibrary Type;
		public bool IsOptional = false;




		public string Name {
			get {
				return ISD_LibHandler.stringValueOf(Type);
			}
		}


		public Lib(iOSLibrary lib) {
			Type = lib;
		}

	}

}
