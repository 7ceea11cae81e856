// Plain stand-in for MaterialDesignThemes (not served by the registries here): only the members QualeBex calls; it does not behave like the real library.
// The queue shows nothing; it keeps the enqueued messages in a list that callers may read.
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        private readonly List<object> messages = new List<object>();

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
        }

        /// <summary>The messages enqueued so far, oldest first (a copy).</summary>
        public IReadOnlyList<object> Messages
        {
            get
            {
                lock (messages)
                {
                    return messages.ToArray();
                }
            }
        }

        public void Enqueue(object content)
        {
            lock (messages)
            {
                messages.Add(content);
            }
        }
    }
}
