/*
 * Keeps the list of tools and registers each new one with the host as an Op command named by its
 * upper-cased trigger. It routes a message to the tool whose trigger equals the message's first
 * word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;

namespace Toolkit
{
    public class Toolbox
    {
        Main MyInstance; public List<Tool> Tools = new List<Tool>();

        public Toolbox(Main myInstance)
        {
            MyInstance = myInstance;
        }

        public bool Register(Tool tool)
        {
            // The shown tool classes do not override Equals, so Contains compares references and
            // the same instance is never registered twice.
            if (!Tools.Contains(tool))
            {
                MyInstance.Host.AddCommand(tool.Trigger.ToUpper(), DbFlags.Op, new ParseCommand(MyInstance.HandleCommand));
                Tools.Add(tool);
                return true;
            }

            return false;
        }

        public bool Handle(string message)
        {
            //Extract the arguments
            string[] args = message.Split(' ');

            //Strip message of arguments
            foreach (Tool tool in Tools)
            {
                if (tool.Trigger == args[0])
                {
                    // The tool gets the rest of the message after the trigger, space included, so
                    // "google cats" passes " cats".
                    return tool.Handle(message.Substring(args[0].Length));
                }
            }

            //No trigger found
            return false;
        }
    }

    public interface Tool
    {
        string Trigger
        {
            get;
        }

        bool Handle(string query);
    }

}
