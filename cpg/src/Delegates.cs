/*
 * Declares delegate signatures for list item edits and text change notifications.
 */
using System.Windows.Controls;

namespace cpg
{
    public delegate void ListItemChanged(ListEditor sender, string new_value, string old_value);

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
}
