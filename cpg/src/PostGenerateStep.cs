namespace cpg
{
    /// <summary>
    /// A command the user wants run after generation
    /// </summary>
    public class PostGenerateStep
    {
        // command line to run, EG: "copy a.txt b.txt"
        public string command { get; set; }

        /// <summary>
        /// Gives the cmd.exe arguments that run the command and end.
        /// </summary>
        public static explicit operator string(PostGenerateStep step)
        {
            return "/C " + step.command;
        }
    }
}
