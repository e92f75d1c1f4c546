#region USINGS
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
#endregion

namespace cpg
{
    /// <summary>
    /// An user input variable that will be used for generation
    /// </summary>
    public class Variable : INotifyPropertyChanged
    {
        #region PUBLIC_FIELDS
        // Variable name aka "key", just a string naming the variable
        // Used as identifier when we pass to cmake as -Dkey=value while genearting
        // This needs to be unique.
        private string name_;
        /// <summary>
        /// Setters always raise PropertyChanged, even when the new value equals the old one.
        /// </summary>
        public string name
        {
            get => name_;
            set
            {
                name_ = value;
                OnPropertyChanged("name");
            }
        }

        // Our variables can be strings, bools, or as a final result list 
        // Depending on the type the "value" will change between these types and will affect how we process the variable
        // But they are STRINGS.
        // bool "ON" true means is "ON", "OFF" = bool false, BUT will also be a string for the sake of simplicity
        // list means we'll have multiple values separated by ";"

        private VariableTypes type_;
        /// <summary>
        /// What type of variable is this
        /// </summary>
        public VariableTypes type
        {
            get => type_;
            set
            {
                type_ = value;
                OnPropertyChanged("type");
            }
        }

        // Default value is what this variable will be after initialization.
        // It will also be used to set variable back to default once it's time to set the "current value"
        private string default_value_;
        public string default_value
        {
            get => default_value_;
            set
            {
                default_value_ = value;
                OnPropertyChanged("default_value");
            }
        }

        // The variable takes the current value when it's requested. Which will be either the default_value or inherited from previously cached variables
        private string current_value_;
        public string current_value
        {
            get => current_value_;
            set
            {
                current_value_ = value;
                OnPropertyChanged("current_value");
            }
        }

        // This is any kind of additional info we need to present for each variable in the UI. (EG: in case of a ListType, this info would be the options). It's untyped as its specifc for each variable type.
        private object container_info_;
        public object container_info
        {
            get => container_info_;
            set
            {
                container_info_ = value;
                OnPropertyChanged("container_info");
            }
        }

        // event for something to subscribe to when changing a variable.
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region PUBLIC_FUNCTIONS
        /// <summary>
        /// Every string starts as empty rather than null, so GetCMakeArgs emits "-D=" for an
        /// untouched variable instead of dropping the quote pairing.
        /// </summary>
        public Variable()
        {
            name = "";
            type = VariableTypes.String;
            default_value = "";
            current_value = "";
        }
        /// <summary>
        /// Copy constructor used to snapshot a variable; only List variables keep container_info,
        /// every other type loses it.
        /// </summary>
        public Variable(Variable variable)
        {
            name = variable.name;
            type = variable.type;
            default_value = variable.default_value;
            current_value = variable.current_value;
            switch (type)
            {
                // DEEP COPY GO BRRR
                case VariableTypes.List:
                    // A fresh collection is built so editing the copy's options never touches the
                    // source list; this throws if a List variable's container_info is null or not
                    // a string sequence.
                    container_info = new ObservableCollection<string>(variable.container_info as System.Collections.Generic.IEnumerable<string>);
                    break;
                // Non-list container_info is dropped rather than shared, so a copy never aliases
                // the original's extra data.
                default:
                    container_info = null;
                    break;
            }
        }
        /// <summary>
        /// Parameter shadows the name property; the string passed is the property name being
        /// reported.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
