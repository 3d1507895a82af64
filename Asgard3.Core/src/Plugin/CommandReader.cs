using System.Linq;

namespace Asgard3.Core.Plugin
{
    /// <summary>
    /// Provides basic parsing functionality for a command's remaining text.
    /// </summary>
    public class CommandReader
    {
        string m_message;

        public CommandReader(string message)
        {
            m_message = message;
        }

        /// <summary>
        /// Returns the number of the parameters remaining.
        /// Returns 0 if the message entered is empty.
        /// Returns 1 if there is only a single parameter.
        /// </summary>
        public int ParameterCount
        {
            get
            {
                if (string.IsNullOrEmpty(m_message))
                    return 0;

                // Split always gives at least one part, so this counts single spaces; double
                // spaces add empty parameters.
                int count =  m_message.Split(' ').Count();
                return count > 0 ? count : 1;
            }
        }

        /// <summary>
        /// Gets the next parameter.
        /// Leading and trailing whitespace are removed.
        /// </summary>
        /// <returns></returns>
        public string GetParameter()
        {
            // With one parameter left, the whole message is returned and the reader is emptied.
            if (ParameterCount > 1)
            {
                string rv = m_message.Split(' ')[0];
                m_message = m_message.Remove(0, rv.Length).TrimStart();
                return rv.Trim();
            }
            else
            {
                string rv = m_message;
                m_message = null;
                // Gives null when nothing is left to read.
                return rv?.Trim();
            }
        }
        /// <summary>
        /// Get the remaining Text
        /// </summary>
        /// <returns></returns>
        public string GetRemaining()
        {
            string rv = m_message;
            m_message = null;
            return rv;
        }
        /// <summary>
        /// Gets the next parameter and tries to parse it as an integer.
        /// Returns '-1' if the parameter cannot be parsed..
        /// </summary>
        /// <returns></returns>
        public int GetNumber()
        {
            // -1 cannot be told apart from a real "-1" parameter.
            int rv;
            if (!int.TryParse(GetParameter(), out rv))
            {
                return -1;
            }
            return rv;
        }
    }
}
