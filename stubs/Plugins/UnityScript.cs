// Stand-in for the UnityScript and Boo runtime libraries that converted scripts import.
namespace UnityScript.Lang
{
    public static class Extensions
    {
        public static int get_length(System.Array array) { return array.Length; }
    }
}

namespace Boo.Lang
{
    public static class Builtins { }
}
