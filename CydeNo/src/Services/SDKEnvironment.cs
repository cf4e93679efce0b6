using System.Diagnostics;

namespace CydeNo.Services
{
    /// <summary>
    /// The app's environment: where its diagnostics go.
    /// </summary>
    internal class SDKEnvironment
    {
        public static readonly SDKEnvironment Current = new SDKEnvironment();

        private readonly DiagnosticsOutput diagnostics = new DiagnosticsOutput();

        public DiagnosticsOutput Diagnostics
        {
            get { return diagnostics; }
        }
    }

    /// <summary>
    /// Diagnostic lines, each under its category, to the debug output.
    /// </summary>
    internal class DiagnosticsOutput
    {
        public void WriteLine(DiagnosticsCategory category, string text)
        {
            Debug.WriteLine("{0}: {1}", category, text);
        }
    }

    /// <summary>
    /// The parts of the app that write diagnostics.
    /// </summary>
    internal enum DiagnosticsCategory
    {
        Scbe
    }
}
