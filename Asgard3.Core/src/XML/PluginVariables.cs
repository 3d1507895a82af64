/*
 * One named value stored by a plugin, keyed by plugin and variable name.
 */
using System;
using System.Xml.Serialization;

namespace Asgard3.Core.XML
{
    public class PluginVariables
    {
        public string PluginName;
        public string VariableName;
        public Object Variable;
    }
}
