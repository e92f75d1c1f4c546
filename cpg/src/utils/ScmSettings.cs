namespace cpg.utils
{
    /// <summary>
    /// Container for the input an IScm gets through ApplySettings.
    /// </summary>
    public class ScmSettings
    {
        // user the scm commands run as
        public string username { get; set; }
    }
}
