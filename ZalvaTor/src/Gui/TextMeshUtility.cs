/*
 * Declares an empty class with no members.
 */
namespace ZalvaTor.Gui {
	public class TextMeshUtility {
	}
}
