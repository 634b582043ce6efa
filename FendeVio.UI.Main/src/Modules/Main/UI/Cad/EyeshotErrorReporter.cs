/*
 * Reports an Eyeshot ErrorOccurred event raised by a named CAD surface. It first notes the message
 * to the native drawing tracer. If a logger is passed in or can be resolved from the Prism
 * container, it then logs a wrapping exception whose properties hold the surface, message, stack
 * trace and uncompiled-object text. Any failure inside is swallowed, so reporting does not throw
 * back into the caller.
 */
using System;
using System.Diagnostics;
using Prism.Ioc;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;

namespace FendeVio.Modules.Main.UI.Cad
{
    /// <summary>
    /// Central handler for <see cref="devDept.Eyeshot.Control.Workspace.ErrorOccurred"/> across CAD surfaces.
    /// Traces the error and forwards it to the error logger when one is available.
    /// </summary>
    public static class EyeshotErrorReporter
    {
        public static void Report(
            string surface,
            devDept.Eyeshot.Control.Workspace.ErrorOccurredEventArgs? args,
            IErrorLogger? errorLogger = null)
        {
            try
            {
                // A null args or message falls back to a fixed text, so tracing and logging always
                // receive a message.
                var message = args?.Message ?? "Eyeshot ErrorOccurred (no message)";
                NativeDrawingTracer.Note($"Eyeshot.ErrorOccurred.{surface}", message);

                // An explicit logger wins; otherwise one is looked up, and when none is found the
                // report ends after tracing.
                var logger = errorLogger ?? TryResolveLogger();
                if (logger is null)
                    return;

                // The exception is only built, never thrown, to carry the text to the logger; a
                // missing stack trace or object becomes an empty string.
                var wrapped = new Exception($"Eyeshot ErrorOccurred [{surface}]: {message}");
                var props = new System.Collections.Generic.Dictionary<string, object?>
                {
                    ["EyeshotSurface"] = surface,
                    ["EyeshotErrorMessage"] = message,
                    ["EyeshotStackTrace"] = args?.StackTrace ?? string.Empty,
                    ["EyeshotObjectNotCompiled"] = args?.ObjectNotCompiled?.ToString() ?? string.Empty,
                };

                logger.Log(wrapped, props);
            }
            catch
            {
                // Best-effort only.
            }
        }

        private static IErrorLogger? TryResolveLogger()
        {
            try
            {
                var container = ContainerLocator.Container;
                // An unset container gives null through the null-conditional, and any exception
                // from resolving is caught and also gives null.
                return container?.Resolve<IErrorLogger>();
            }
            catch
            {
                return null;
            }
        }
    }
}
