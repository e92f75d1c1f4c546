namespace cpg
{
    /// <summary>
    /// What type of variable can be stored
    /// </summary>
    public enum VariableTypes
    {
        /// <summary>
        /// Every type is stored as a string; Bool uses "ON"/"OFF" and List joins items with ";".
        /// </summary>
        String,         // plain sting   ( EG: "path/my/path/here" )
        Bool,           // boolean "ON"/"OFF" ( EG: "ON" )
        List            // list of values seperated with ";" ( EG: "my_custom_option;my_custom_option1" )
    }
}
