/*
 * Keeps every logged message in memory, in arrival order, readable through Messages.
 */
using System.Collections.Generic;

namespace Computer_Certificate_Store_Management
{
    class LogSink
    {
        List<string> messages = new List<string>();
        public List<string> Messages
        {
            get { return messages; }
            private set { messages = value; }
        }

        public void Log(string Message)
        {
            messages.Add(Message);
        }
    }
}
