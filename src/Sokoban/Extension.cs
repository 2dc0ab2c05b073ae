/*
 * Returns the string overwritten from an index; "abcde", 3, "XYZ" gives "abcXYZ".
 */
namespace Sokoban
{
    public static class Extension
    {
        public static string ReplaceAt(this string str, int index, string replace)
        {
            return str.Remove(index, System.Math.Min(replace.Length, str.Length - index)).Insert(index, replace);
        }
    }
}
