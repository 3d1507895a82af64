/*
 * A key and value pair with settable properties and a parameterless constructor, so XmlSerializer
 * can read and write it.
 */
using System;

namespace Asgard3.Core.BattleNetClient
{
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
