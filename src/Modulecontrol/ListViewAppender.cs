/*
 * log4net appender behind the main window's log box: every logging event is formatted with the
 * appender's layout and queued. The window's UI timer takes the messages off the queue with
 * GetMessage while nrNewMessages is above zero. The appender is registered by the log4net section
 * of App.config, which the XmlConfigurator attribute below has log4net read.
 */
using System.Collections.Concurrent;
using System.Threading;
using log4net.Appender;
using log4net.Core;

[assembly: log4net.Config.XmlConfigurator]

namespace ModuleControl
{
    public class ListViewAppender : AppenderSkeleton
    {
        private static readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
        private static int count;

        public static int nrNewMessages
        {
            get { return count; }
        }

        /// <summary>
        /// Takes the oldest message off the queue; "" when there is none.
        /// </summary>
        public static string GetMessage()
        {
            string message;
            if (!messages.TryDequeue(out message))
            {
                return "";
            }
            Interlocked.Decrement(ref count);
            return message;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            messages.Enqueue(RenderLoggingEvent(loggingEvent).TrimEnd('\r', '\n'));
            Interlocked.Increment(ref count);
        }
    }
}
