using System;

namespace cpg.utils
{
    /// <summary>
    /// Source Control Software Interface.
    /// Used to control the conenction with the repository
    /// </summary>
    interface IScm
    {
        // Will sync workspace with client view
        // return false if any erros happened.
        bool Synch();

        // Needed to update any settings we change in the ui object
        void ApplySettings(ScmSettings settings);
        // Must have to allow code to outpu data
        void RedirectOutput(Action<string, int> callback);

        // variables the scm will control
        // used as a container for our input.
        ScmSettings scm_settings_ { get; set; }
        /// <summary>
        /// Folder to update; Perforce matches it against each client root.
        /// </summary>
        string workspace_ { get; set; }
    }
}
