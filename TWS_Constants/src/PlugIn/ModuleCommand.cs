using System.Runtime.Serialization;

namespace PlugIn
{
    /// <summary>
    /// Base of the SIP plug-in commands and responses: the module that runs the command and the
    /// command's name. DataMember orders 1 to 3 belong to this class.
    /// </summary>
    [DataContract(Name = "ModuleCommand")]
    public class ModuleCommand
    {
        [DataMember(Order = 1)]
        public string Module { get; set; }

        [DataMember(Order = 2)]
        public string Command { get; set; }

        public ModuleCommand()
        {
        }
    }
}
