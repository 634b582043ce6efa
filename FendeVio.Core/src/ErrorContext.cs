/*
 * Keeps an ordered list of named scopes, each with optional key/value data, that callers open and
 * close around work so a snapshot can say where an error happened. PushScope appends a scope and
 * returns a token whose Dispose removes that same scope, whatever order tokens are disposed in.
 * SetScope and ClearScope tie one token to an owner object, so setting again for the same owner
 * replaces its scope instead of stacking a second one. Snapshot turns the list into a breadcrumb
 * string plus merged data. Every read or change of the list happens under _gate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FendeVio.Core.Infrastructure;

namespace FendeVio.Core
{
    public sealed class ErrorContext : IErrorContext
    {
        private readonly object _gate = new object();
        private readonly List<Scope> _scopes = new List<Scope>();
        /// <summary>
        /// Owner keys are held weakly, so this table does not keep an owner object alive.
        /// </summary>
        private readonly ConditionalWeakTable<object, IDisposable> _ownedScopes = new ConditionalWeakTable<object, IDisposable>();

        public IDisposable PushScope(string name, IReadOnlyDictionary<string, object>? data = null)
        {
            var scope = new Scope(name, data);
            lock (_gate)
            {
                _scopes.Add(scope);
            }

            // The token holds the Scope instance itself, and removal matches by reference, so two
            // scopes with the same name never remove each other.
            return new PopToken(this, scope);
        }

        public void SetScope(object owner, string name, IReadOnlyDictionary<string, object>? data = null)
        {
            // A null owner is ignored and no scope is pushed.
            if (owner is null)
            {
                return;
            }

            lock (_gate)
            {
                // Replace any scope previously attached to this owner instance.
                if (_ownedScopes.TryGetValue(owner, out var previous))
                {
                    // Disposing the old token first takes its scope out of the list, so the
                    // replacement is appended at the end of the breadcrumbs, not at the old
                    // position.
                    previous.Dispose();
                    _ownedScopes.Remove(owner);
                }

                // PushScope takes _gate again while this method holds it; C# lock is re-entrant on
                // the same thread, so this does not block.
                var token = PushScope(name, data);
                _ownedScopes.Add(owner, token);
            }
        }

        public void ClearScope(object owner)
        {
            if (owner is null)
            {
                return;
            }

            lock (_gate)
            {
                if (_ownedScopes.TryGetValue(owner, out var token))
                {
                    token.Dispose();
                    _ownedScopes.Remove(owner);
                }
            }
        }

        public Dictionary<string, object> Snapshot()
        {
            var result = new Dictionary<string, object>();
            lock (_gate)
            {
                // With no scopes the result is empty and has no Breadcrumbs key.
                if (_scopes.Count == 0)
                {
                    return result;
                }

                // Scopes "Import" then "Parse" give "Import -> Parse". Data is merged after this
                // line, so a data key named "Breadcrumbs" replaces this string.
                result["Breadcrumbs"] = string.Join(" -> ", _scopes.Select(s => s.Name));
                foreach (var scope in _scopes)
                {
                    if (scope.Data is null)
                    {
                        continue;
                    }
                    foreach (var kvp in scope.Data)
                    {
                        result[kvp.Key] = kvp.Value; // later scopes override earlier ones
                    }
                }
            }

            return result;
        }

        private void Remove(Scope scope)
        {
            lock (_gate)
            {
                _scopes.Remove(scope);
            }
        }

        /// <summary>
        /// Has no custom equality, so each instance is distinct even when name and data match
        /// another.
        /// </summary>
        private sealed class Scope
        {
            public Scope(string name, IReadOnlyDictionary<string, object>? data)
            {
                Name = name;
                Data = data;
            }

            public string Name { get; }

            public IReadOnlyDictionary<string, object>? Data { get; }
        }

        private sealed class PopToken : IDisposable
        {
            private readonly ErrorContext _owner;
            private readonly Scope _scope;
            private bool _disposed;

            public PopToken(ErrorContext owner, Scope scope)
            {
                _owner = owner;
                _scope = scope;
            }

            public void Dispose()
            {
                // A second Dispose returns here, so disposing a token twice removes its scope only
                // once.
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _owner.Remove(_scope);
            }
        }
    }
}
