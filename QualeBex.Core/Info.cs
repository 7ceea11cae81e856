/*
 * Carries the outcome of an operation: a success flag, a readable message and, on failure, the
 * exception with its message and stack trace. The three constructors cover a plain success or
 * exception, a custom message with a chosen flag, and an exception with a custom message.
 * AppendMessage grows the message line by line, and GetErrorTextBlock wraps the error text in a
 * WPF TextBlock for display.
 */
using System;

using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows;

namespace QualeBex.Core
{
    public class Info
    {
        public Boolean Successfull { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
        public string Stacktrace { get; set; }
        /// <summary>
        /// No constructor here sets ExitCode, so it stays null until a caller assigns it.
        /// </summary>
        public string ExitCode { get; set; }
        public Exception Exception { get; set; }

        /// <summary>
        /// Called with no argument or with null, this builds a success record with empty error
        /// text; otherwise it copies the exception's message and stack trace and marks failure.
        /// </summary>
        public Info(Exception e = null)
        {
            if (e == null)
            {
                Message = "Operation successful";
                Successfull = true;
                ErrorMessage = "";
                Stacktrace = "";
            }
            else
            {
                Message = "Error:";
                Successfull = false;
                ErrorMessage = e.Message;
                Stacktrace = e.StackTrace;
                Exception = e;
            }
        }

        /// <summary>
        /// Exception stays null here, so a failure built this way has a message but no error text
        /// or stack trace.
        /// </summary>
        public Info(string message, bool succeeded = true)
        {
            Message = message;
            Successfull = succeeded;
            ErrorMessage = "";
            Stacktrace = "";
        }

        /// <summary>
        /// e must not be null, because its Message is read directly; null throws a
        /// NullReferenceException.
        /// </summary>
        public Info(Exception e, string message)
        {
            Message = message;
            Successfull = false;
            ErrorMessage = e.Message;
            Stacktrace = e.StackTrace;
            Exception = e;
        }

        public void AppendMessage(string message)
        {
            // Each call adds a newline before the new text, so "Error:" followed by "disk full"
            // reads as two lines.
            Message += "\n" + message;
        }

        public TextBlock GetErrorTextBlock(int width = 400)
        {
            // Shows ErrorMessage, not Message, so a success record yields an empty block.
            return new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                Text = ErrorMessage,
                Width = width
            };
        }
    }
}
