using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace cpg
{
    /// <summary>
    /// Interaction logic for ListEditor.xaml
    /// </summary>
    public partial class ListEditor : UserControl
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<string>), typeof(ListEditor));

        public ObservableCollection<string> Items
        {
            get => (ObservableCollection<string>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        /// <summary>
        /// Raised after an edited item has replaced the old one in Items.
        /// </summary>
        public event ListItemChanged ListItemChanged;

        public ListEditor()
        {
            InitializeComponent();
        }

        private void OnItemEdited(object sender, RoutedEventArgs e)
        {
            var box = (TextBox)sender;
            // the container gives the index, so equal items are told apart
            int index = items_list.ItemContainerGenerator.IndexFromContainer(ItemsControl.ContainerFromElement(items_list, box));
            string old_value = Items[index];
            if (box.Text == old_value)
                return;
            Items[index] = box.Text;
            ListItemChanged?.Invoke(this, box.Text, old_value);
        }
    }
}
