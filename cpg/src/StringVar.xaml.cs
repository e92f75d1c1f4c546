/*
 * WPF user control that holds a name and a value as two string dependency properties, so XAML can
 * bind both.
 */
using System.Windows;
using System.Windows.Controls;

namespace cpg
{
    /// <summary>
    /// Interaction logic for StringVar.xaml
    /// </summary>
    public partial class StringVar : UserControl
    {
        /// <summary>
        /// Registered without metadata, so both default to null until they are set or bound.
        /// </summary>
        public static readonly DependencyProperty VarNameProperty =     DependencyProperty.Register("VarName",  typeof(string), typeof(StringVar));
        public static readonly DependencyProperty VarValueProperty =    DependencyProperty.Register("VarValue", typeof(string), typeof(StringVar));
    
        public string VarName
        {
            // Bindings call GetValue and SetValue directly, so logic added to these wrappers would
            // be skipped.
            get => (string)GetValue(VarNameProperty);
            set => SetValue(VarNameProperty, value);
        }
        public string VarValue
        {
            get => (string)GetValue(VarValueProperty);
            set => SetValue(VarValueProperty, value);
        }

        public StringVar()
        {
            InitializeComponent();
        }
    }
}
