using System;
using System.IO.Pipes;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace QuickLauncher
{
    // Single-instance helper using named pipes
    public static class SingleInstanceHelper
    {
        /// <summary>
        /// Every copy must use this exact name; a copy built with a different name would not see
        /// the others and would start as a second primary.
        /// </summary>
        private const string PipeName = "QuickLauncher_Pipe_8A3F9B2C";
        private static CancellationTokenSource? cts;

        private static bool IsDesignMode =>
            DesignerProperties.GetIsInDesignMode(new DependencyObject());

        // Attempt to become the single instance. If already running, notify it and return false.
        public static bool TryStartSingleInstance(Action showWindowAction)
        {
            if (IsDesignMode)
                return true; // in designer, always treat as primary to open window

            // Try to create server first to detect if another instance is listening
            if (TryCreateServer(showWindowAction))
            {
                return true; // we are the primary instance
            }

            // If we couldn't create server, another instance is likely running. Notify it.
            NotifyFirstInstance();
            return false;
        }

        public static void Stop()
        {
            cts?.Cancel();
        }

        private static bool TryCreateServer(Action showWindowAction)
        {
            if (IsDesignMode)
                return true; // avoid interfering with designer

            try
            {
                // The token is shared by the listen loop and Stop(), so it is created before the
                // loop starts.
                cts = new CancellationTokenSource();
                // Creating the first server here fails when another instance already owns the pipe
                var firstServer = new NamedPipeServerStream(
                    PipeName,
                    PipeDirection.In,
                    1,
                    PipeTransmissionMode.Message);
                // The loop runs on a pool thread so the blocking pipe waits never hold up the UI
                // thread.
                _ = Task.Run(async () =>
                {
                    // The first pass reuses the instance that proved ownership; later passes
                    // create a fresh one, since only one instance may exist at a time.
                    NamedPipeServerStream? pendingServer = firstServer;
                    while (!cts.Token.IsCancellationRequested)
                    {
                        try
                        {
                            using var server = pendingServer ?? new NamedPipeServerStream(
                                PipeName,
                                PipeDirection.In,
                                1,
                                PipeTransmissionMode.Message);
                            pendingServer = null;

                            // Connecting is the whole signal; the byte the client writes is never
                            // read.
                            await server.WaitForConnectionAsync(cts.Token);

                            // Signal UI to show window
                            if (Application.Current?.Dispatcher != null)
                            {
                                // Invoke blocks until the window action finishes on the UI thread,
                                // so signals are handled one at a time.
                                Application.Current.Dispatcher.Invoke(() => showWindowAction?.Invoke());
                            }

                            server.Disconnect();
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation from Stop() is the only way out of the loop; any other
                            // error starts a new pass.
                            break;
                        }
                        catch
                        {
                            // Ignore server loop errors; wait a moment, then keep trying
                            await Task.Delay(100);
                        }
                    }
                });
                return true;
            }
            catch
            {
                // Any failure to create the pipe counts as another copy already running.
                return false;
            }
        }

        private static void NotifyFirstInstance()
        {
            if (IsDesignMode)
                return;

            try
            {
                using var client = new NamedPipeClientStream(
                    ".",
                    PipeName,
                    PipeDirection.Out);

                // The client waits at most 100 ms; if the primary is slow, the second copy still
                // quits without showing the window.
                client.Connect(100);
                // Send a simple message
                client.WriteByte(1);
            }
            catch
            {
                // Ignore errors: primary might not be ready
            }
        }
    }
}
