/*
 * Holds one command entry (description, command text, parameter text and the delegate to run),
 * plus two exception types that carry no message of their own.
 */
using System;

namespace RalsaTec
{
    public class ParseCommandNotFoundException : Exception
    {
        public ParseCommandNotFoundException() : base() { }
    }

    public class ParseCommandNotUniqueException : Exception
    {
        public ParseCommandNotUniqueException() : base() { }
    }

    public class ParseCommand
    {
        public string description;
        public string command;
        public string parameters;
        public parseFuncDelegate func;

        /// <summary>
        /// Private, so an entry can only be built with all four fields supplied.
        /// </summary>
        private ParseCommand() { }

        public ParseCommand(string description, string command, string parameters, parseFuncDelegate func)
        {
            this.description = description;
            this.command = command;
            this.parameters = parameters;
            this.func = func;
        }
    }
}
