// Stand-in for the Unity editor's file panel (not Unity itself): it returns the file the host
// offers through Host.OfferedFile, or "" as a cancelled panel does.
namespace UnityEditor
{
    public static class EditorUtility
    {
        public static string OpenFilePanel(string title, string directory, string extension) =>
            UnityEngine.Host.OfferedFile ?? "";
    }
}
