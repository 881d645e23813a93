namespace MelroNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    public static class ListViewHelper
    {
        /// <summary>
        /// DoubleBuffered is protected on Control, so it is set through reflection.
        /// </summary>
        public static void SetDoubleBuffered(ListView listView, bool doubleBuffered)
        {
            // If the property were not found, GetProperty would return null and this line would
            // throw NullReferenceException.
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(listView, doubleBuffered, null);
        }
    }

    public static class LocalExtensions
    {
        /// <summary>
        /// An empty source gives an empty string.
        /// </summary>
        public static string StringConcatenate<T>(IEnumerable<T> source, Func<T, string> func)
        {
            return string.Concat(source.Select(func));
        }
    }
}
