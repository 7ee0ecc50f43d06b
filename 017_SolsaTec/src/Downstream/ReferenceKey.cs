/*
 * Key pairing an object reference with an integer index; two keys match only when they hold the
 * same instance and the same index.
 */
using System;

namespace Downstream
{
  internal struct ReferenceKey<TTarget>
    : IEquatable<ReferenceKey<TTarget>>
    where TTarget : class
  {
    private readonly int _index;
    private readonly TTarget _target;

    internal ReferenceKey
    (TTarget target,
     int index)
    {
      this._index = index;
      this._target = target;
    }

    public bool Equals
    (ReferenceKey<TTarget> other)
    {
      // Casting to object forces a reference comparison, so any == overload on TTarget is
      // bypassed.
      return (object) this._target ==
             (object) other._target &&
             this._index == other._index;
    }

    public override bool Equals
    (object obj)
    {
      if (obj is
        ReferenceKey<TTarget>)
      {
        ReferenceKey<TTarget> key =
          (ReferenceKey<TTarget>) obj;
        return this.Equals(key);
      }

      return false;
    }

    public override int GetHashCode()
    {
      // For example, a target hash of 10 with index 3 gives 655353.
      return ((object) this._target).GetHashCode() * 65535 +
             this._index;
    }
  }
}
