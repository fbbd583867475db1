/*
 * Attribute that carries one extra name for whatever it marks; the same target may carry several
 * of them, each read back through Name.
 */
using System;

namespace Beldavia.Configuration
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class AlternateConfigurationNameAttribute : Attribute
    {
        private string _name;

        public AlternateConfigurationNameAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
