/*
 * One entry of a check combo box: a display title, a checked state and a Tag object that can carry
 * any caller data.
 */
namespace DordeRo.Domain.Data
{
    public class CheckComboBoxItem
    {
        public string Title { get; set; }
        public bool IsChecked { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// Leaves Title and Tag null and IsChecked false; note the other constructor takes tag
        /// before isChecked.
        /// </summary>
        public CheckComboBoxItem()
        {

        }

        public CheckComboBoxItem(string title, object tag, bool isChecked)
        {
            Title = title;
            IsChecked = isChecked;
            Tag = tag;
        }
    }
}
