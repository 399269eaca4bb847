/*
 * Two kinds of build flag: compiler flags and linker flags.
 */
namespace JALMENIA.IOSDeploy {
	public enum FlagType {
		CompilerFlag,
		LinkerFlag
	}
}
