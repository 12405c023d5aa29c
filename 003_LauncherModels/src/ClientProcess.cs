using System.Diagnostics;

namespace Launcher.Models
{
    public class Blah
    {

    }

    /// <summary>Class that stores information about a running client instance.</summary>
    public class ClientProcess : Process
    {


        #region Members

        /// <summary>The number of the instance in the instance list.</summary>
        public int InstanceNumber { get; set; }

        #endregion Members
    }
}
