using System.Collections.Generic;

namespace JobSheetBuilder
{
    /// <summary>
    /// Class NewStyleTableValueList.
    /// </summary>
    public class NewStyleTableValueList : List<NewStyleTableValue>
    {
        /// <summary>
        /// Adds the field.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="value">The value.</param>
        public void AddField(string title, string value)
        {
            Add(new NewStyleTableValue(title, value));
        }
    }
}
