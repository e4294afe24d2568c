// Stand-in for UnityEngine.Assertions: only named by a file's usings; no assertion is called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
