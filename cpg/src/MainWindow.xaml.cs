/*
 * Fills the window's choice boxes from the generator, platform, SCM and variable-type enums. It
 * then builds one CMake object that shares the window's variable and post-generate step
 * collections, and one Perforce object, and sends the output of both into log_box. The add buttons
 * grow those shared collections, so the CMake object sees the new entries without any further
 * call. Generate can first sync the source folder through Perforce, stopping if that fails. It
 * then pushes the folders, generator and platform into CMake and starts generation with the
 * toolset.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using cpg.utils;

namespace cpg
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region PRIVATE_FIELDS
        /// <summary>
        /// Passed by ref to the CMake constructor, so CMake may replace the collection this field
        /// holds.
        /// </summary>
        private ObservableCollection<Variable> variables_ = new ObservableCollection<Variable>();
        private readonly ObservableCollection<PostGenerateStep> post_generate_steps_ = new ObservableCollection<PostGenerateStep>();

        private readonly CMake cmake_;
        private readonly Perforce perforce_;
        #endregion

        #region PUBLIC_FUNCTIONS
        public MainWindow()
        {
            InitializeComponent();
            generator_box.ItemsSource = Enum.GetValues(typeof(Generators));
            generator_box.SelectedItem = Generators.VS2017;
            platform_box.ItemsSource = Enum.GetValues(typeof(Platforms));
            platform_box.SelectedItem = Platforms.Win32;
            scm_box.ItemsSource = Enum.GetValues(typeof(Scm));
            scm_box.SelectedItem = Scm.Disabled;
            new_type.ItemsSource = Enum.GetValues(typeof(VariableTypes));
            new_type.SelectedItem = VariableTypes.String;

            // CMake is built after the boxes are filled and gets the same collections that
            // OnAddVariable and OnAddPostGenerateStep later add to.
            cmake_ = new CMake(ref variables_, post_generate_steps_);
            cmake_.RedirectOutput(Log);
            cmake_.OnGenerateDone += (sender, e) => Log("Generation done", 0);
            perforce_ = new Perforce();
            perforce_.RedirectOutput(Log);
        }
        #endregion

        #region PRIVATE_FUNCTIONS
        // output and OnGenerateDone come on other threads, so the log is written through the Dispatcher
        private void Log(string text, int verbosity)
        {
            Dispatcher.BeginInvoke(new Action(() => log_box.AppendText(text + Environment.NewLine)));
        }

        private void OnAddVariable(object sender, RoutedEventArgs e)
        {
            var variable = new Variable();
            variable.name = new_name.Text;
            variable.type = (VariableTypes)new_type.SelectedItem;
            variable.default_value = new_default.Text;
            // A new variable starts with current_value equal to its default, so an unedited
            // variable keeps the typed default.
            variable.current_value = variable.default_value;
            variables_.Add(variable);

            if (variable.type == VariableTypes.List)
            {
                var list_editor = new ListEditor();
                // The default is split on ';', so "a;b" gives two items and an empty default still
                // gives one empty item.
                list_editor.Items = new ObservableCollection<string>(variable.default_value.Split(';'));
                variable.container_info = list_editor.Items;
                // Each edit rebuilds current_value by joining every item with ';', so items a and
                // c give "a;c".
                list_editor.ListItemChanged += (editor, new_value, old_value) => variable.current_value = string.Join(";", editor.Items);
                variables_panel.Children.Add(list_editor);
            }
            else
            {
                var string_var = new StringVar();
                // The name binding only shows the value, while the value binding is two-way, so
                // typing in the StringVar writes back to current_value.
                string_var.SetBinding(StringVar.VarNameProperty, new Binding("name") { Source = variable });
                string_var.SetBinding(StringVar.VarValueProperty, new Binding("current_value") { Source = variable, Mode = BindingMode.TwoWay });
                variables_panel.Children.Add(string_var);
            }
        }

        private void OnAddPostGenerateStep(object sender, RoutedEventArgs e)
        {
            post_generate_steps_.Add(new PostGenerateStep { command = new_step.Text });
        }

        private void OnGenerate(object sender, RoutedEventArgs e)
        {
            // When Perforce is chosen, the sync must succeed before CMake runs; a false result
            // from Synch ends the handler without generating.
            if ((Scm)scm_box.SelectedItem == Scm.Perforce)
            {
                perforce_.ApplySettings(new ScmSettings { username = user_name.VarValue });
                perforce_.workspace_ = source_dir.VarValue;
                if (perforce_.Synch() == false)
                    return;
            }
            // These settings are pushed on every click, so changes made in the boxes since the
            // last run take effect.
            cmake_.SetSourceDirectory(source_dir.VarValue);
            cmake_.SetOutputDirectory(output_dir.VarValue);
            cmake_.SetGenerator((Generators)generator_box.SelectedItem);
            cmake_.SetPlatform((Platforms)platform_box.SelectedItem);
            cmake_.Generate(toolset.VarValue);
        }
        #endregion
    }
}
