/*
 * Holds a replaceable Action so that several observers can share one callback.
 */
using System;

namespace EmbeddedAttributes
{
    internal class ActionHolder
    {
        public ActionHolder(Action callback)
        {
            Action = callback;
        }

        public Action Action { get; set; }
    }
}
