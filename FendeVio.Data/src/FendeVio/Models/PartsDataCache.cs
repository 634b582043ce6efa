/*
 * Keeps a list of parts tied to one update and hands out new lists built from each part's DeepCopy
 * result.
 */
using System.Collections.Generic;

namespace FendeVio.Models;

public class PartsDataCache
{
    private List<Part> _cachedParts;
    public PartsDataCache(Update update, List<Part> parts)
    {
        Update = update;
        _cachedParts = parts;
    }
    public Update Update { get; }
    public List<Part> GetCachedCopy()
    {
        var copyList = new List<Part>();
        foreach (var part in _cachedParts)
        {
            // Callers get a fresh list, so adding or removing its items never changes the cached
            // list.
            copyList.Add(part.DeepCopy());
        }
        return copyList;
    }
}
