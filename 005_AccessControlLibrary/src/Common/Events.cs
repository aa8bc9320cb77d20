/*
 * Generic EventArgs carrying one typed Item, set in the constructor and private to change
 * afterwards.
 */
using System;

namespace AccessControlLibrary.Common
{
    public class Events
    {
        public sealed class SoltedexEventArgs<T> : EventArgs
        {
            public T Item { get; private set; }

            public SoltedexEventArgs(T item)
            {
                this.Item = item;
            }
        }
    }
}
