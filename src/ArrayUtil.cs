public static class ArrayUtil
{
    /// <summary>
    /// Resets every element to its default value; the length stays.
    /// </summary>
    public static void Clear<T>(T[] array)
    {
        if (array != null)
        {
            System.Array.Clear(array, 0, array.Length);
        }
    }
}
