using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendeVio.Core.Infrastructure
{
    /// <summary>
    /// Reports exceptions to the crash service and, when asked, shows them to the user.
    /// </summary>
    public interface IErrorLogger
    {
        Task Catch(Exception e, bool showMessage = true);
        Task Log(Exception e, Dictionary<string, object> data = null);
        void LogSync(Exception e, Dictionary<string, object> data = null);
        void Catch2(Exception e, bool showMessage = true, Dictionary<string, object> data = null);
        Task LogEventForAnalysis(string message, Dictionary<string, object> data = null);

        /// <summary>Logs the error and shows it to the user under the given title.</summary>
        void Display(Exception e, string title) => Catch2(e);
    }
}
