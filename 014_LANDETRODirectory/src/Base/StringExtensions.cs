namespace LANDETRO.Directory.Base
{
    public static class StringExtensions
    {
        /// <summary>
        /// Removes only the first match, found with a culture-sensitive IndexOf. The text is
        /// returned unchanged when there is no match or textToRemove is empty.
        /// </summary>
        public static string RemoveFirstOccurence(this string text, string textToRemove)
        {
            int startIndex = text.IndexOf(textToRemove, 0);
            if (startIndex < 0)
            {
                return text;
            }
            return text.Remove(startIndex, textToRemove.Length);
        }
    }
}
