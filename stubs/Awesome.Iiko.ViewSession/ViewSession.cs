// Stand-in for the window session library (Awesome.Iiko.ViewSession): shows the plug-in's windows, one at a time,
// on a UI thread of the session's own.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Awesome.Iiko.ViewSession.Enums
{
    /// <summary>
    /// How a session's windows attach to the host's process.
    /// </summary>
    public enum ProcessAttachingType
    {
        Loose
    }
}

namespace Awesome.Iiko.ViewSession
{
    /// <summary>
    /// A session of plug-in windows shown one after another.
    /// </summary>
    public interface IViewSession
    {
        /// <summary>
        /// Starts a session with the window and waits for its end, or, while a session runs, replaces its window.
        /// </summary>
        void ShowView(Func<Window> factory);

        /// <summary>
        /// Ends the running session, if any.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Shows one window at a time on an STA thread of its own. The first <see cref="ShowView"/> starts the session and
    /// blocks its caller until the session ends (by <see cref="Close"/> or by the user closing the window); a
    /// <see cref="ShowView"/> during the session, from any thread, replaces the window.
    /// </summary>
    public class ViewSession : IViewSession
    {
        private readonly object _sync = new object();
        private Session _session;

        public ViewSession(Enums.ProcessAttachingType attachingType)
        {
        }

        /// <inheritdoc/>
        public void ShowView(Func<Window> factory)
        {
            Session session;
            bool isNew;

            lock (_sync)
            {
                isNew = _session == null;

                if (isNew)
                {
                    _session = new Session();
                }

                session = _session;
            }

            if (isNew)
            {
                Run(session, factory);
            }
            else
            {
                session.Ready.Wait();
                session.Dispatcher.Invoke(() => Replace(session, factory));
            }
        }

        /// <inheritdoc/>
        public void Close()
        {
            Session session;

            lock (_sync)
            {
                session = _session;
                _session = null;
            }

            if (session == null)
            {
                return;
            }

            session.Ready.Wait();
            session.Dispatcher.BeginInvoke((Action)(() => End(session)));
        }

        private void Run(Session session, Func<Window> factory)
        {
            Exception error = null;

            var thread = new Thread(() =>
            {
                session.Dispatcher = Dispatcher.CurrentDispatcher;
                session.Ready.Set();

                try
                {
                    Replace(session, factory);
                }
                catch (Exception ex)
                {
                    error = ex;
                    session.Ended = true;
                    Detach(session);
                    session.Dispatcher.InvokeShutdown();
                    return;
                }

                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            thread.Join();

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        // Runs on the session's UI thread.
        private void Replace(Session session, Func<Window> factory)
        {
            // A late call for a session that has just ended.
            if (session.Ended)
            {
                return;
            }

            var window = factory();
            var previous = session.Window;

            session.Window = window;
            window.Closed += (sender, e) =>
            {
                // The user closed the session's window, or the window closed itself.
                if (session.Window == window)
                {
                    Detach(session);
                    End(session);
                }
            };
            window.Show();

            previous?.Close();
        }

        // Runs on the session's UI thread.
        private static void End(Session session)
        {
            var window = session.Window;

            session.Ended = true;
            session.Window = null;
            window?.Close();
            session.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        private void Detach(Session session)
        {
            lock (_sync)
            {
                if (_session == session)
                {
                    _session = null;
                }
            }
        }

        private sealed class Session
        {
            public readonly ManualResetEventSlim Ready = new ManualResetEventSlim();
            public Dispatcher Dispatcher;
            public Window Window;
            public bool Ended;
        }
    }
}
