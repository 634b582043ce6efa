/*
 * Declares error-context scopes: disposable pushed scopes, owner-keyed set and clear, and a
 * dictionary snapshot.
 */
using System;
using System.Collections.Generic;

namespace FendeVio.Core.Infrastructure
{
    public interface IErrorContext
    {
        IDisposable PushScope(string name, IReadOnlyDictionary<string, object>? data = null);
        void SetScope(object owner, string name, IReadOnlyDictionary<string, object>? data = null);
        void ClearScope(object owner);
        Dictionary<string, object> Snapshot();
    }
}
