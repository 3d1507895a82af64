/*
 * Stores values owned by plugins, keyed by plugin name and variable name, and saves them as a
 * PluginVariables element of PluginVariable items. FindVariable returns the matching entry or
 * creates and adds one, and AddVariable uses it to store a value.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Asgard3.Core.XML
{
    public class PluginSettings
    {
        #region PluginVariables
        [XmlArray("PluginVariables")]
        [XmlArrayItem("PluginVariable")]
        // The saved list
        public List<PluginVariables> Items
        {
            get
            {
                return _pVariables;
            }
            set
            {
                // Only assignment of the whole list takes the lock; lookups and additions work on
                // the list directly.
                lock (_objLockThis)
                    _pVariables = value;
            }
        }

        [XmlIgnore]
        private readonly object _objLockThis = new object();
        private List<PluginVariables> _pVariables = new List<PluginVariables>();

        /// <summary>
        /// Finds a plugin variable, adding it when it does not exist yet.
        /// </summary>
        public PluginVariables FindVariable(String PluginName, String VariableName)
        {
            if (String.IsNullOrEmpty(PluginName))
                return null;
            if (String.IsNullOrEmpty(VariableName))
                return null;

            // Both names must match exactly, with case taken into account.
            PluginVariables pVariable = Items.Find(u => u.PluginName == PluginName && u.VariableName == VariableName);

            if (pVariable == null)
            {
                PluginVariables newVariable = new PluginVariables()
                {
                    PluginName = PluginName,
                    VariableName = VariableName
                };
                Items.Add(newVariable);
                return newVariable;
            }
            return pVariable;
        }

        public bool AddVariable(String PluginName, String VariableName, Object Variable)
        {
            PluginVariables pVariable = FindVariable(PluginName, VariableName);
            // FindVariable returns null only when a name is null or empty, so the code after this
            // block runs only for such names.
            if (pVariable != null)
            {
                pVariable.Variable = Variable;
                return true;
            }

            pVariable = new PluginVariables()
            {
                PluginName = PluginName,
                VariableName = VariableName,
                Variable = Variable
            };

            Items.Add(pVariable);
            return true;
        }
        #endregion

    }
}
