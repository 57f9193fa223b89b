// Stand-in for CodeStage Anti-Cheat Toolkit's CodeStage.AntiCheat.Common namespace (imported, nothing used from it).
namespace CodeStage.AntiCheat.Common {
	internal static class ACTkConstants {
	}
}
