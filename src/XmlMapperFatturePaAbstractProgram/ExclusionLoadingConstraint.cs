/*
 * Flags, by settings section, that the command line has set a value, so that the section is not
 * loaded from the settings file. A flag is false until set.
 */
using System.Collections.Generic;

namespace XmlMapperFatturePaAbstractProgram
{
    public class ExclusionLoadingConstraint
    {
        private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();

        public bool this[string section]
        {
            get { return _flags.TryGetValue(section, out var flag) && flag; }
            set { _flags[section] = value; }
        }
    }
}
