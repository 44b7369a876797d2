/*
 * Contract for identified objects that convert to and from dictionaries and can save, merge and
 * wipe their state.
 */
using System.Collections.Generic;

public interface Synchronizable
{
    string identifier
    {
        get;
    }
    bool isPublic
    {
        get;
    }
    Dictionary<string, object> AsDictionary();
    void FromDictionary(Dictionary<string, object> dict);
    void Save();
    bool Merge(Dictionary<string, object> dictionaryToMerge);
    void Wipe();
}
