/*
 * Signals that a required property key has no value; the message names the key, and
 * MissedProertyKey returns it.
 */
using System;

namespace SolsaTec.DAO
{
    public class PropertyNotSetException : Exception
    {
        string missedPropertyKey;

        public PropertyNotSetException(string missedPropertyKey)
            : base("Property " + missedPropertyKey + " is not set!")
        {
            this.missedPropertyKey = missedPropertyKey;
        }

        public string MissedProertyKey
        {
            get
            {
                return missedPropertyKey;
            }
        }
    }
}
