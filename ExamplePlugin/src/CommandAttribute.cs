using System;

namespace ExamplePlugin
{
    /// <summary>
    /// Marks a method as the handler of a chat command: its keyword and the access it needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public string Keyword { get; set; }
        public AccessLevel AccessLevel { get; set; }
    }

    /// <summary>
    /// The access a command needs.
    /// </summary>
    public enum AccessLevel
    {
        Basic
    }
}
