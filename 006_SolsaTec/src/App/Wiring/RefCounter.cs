/*
 * Keeps a 64-bit count that several threads can share, changed only through Interlocked calls,
 * with an increment that will not raise a count already at zero.
 */
namespace App.Wiring
{
  internal class RefCounter
  {
    private long value;

    public RefCounter(
      long initialValue = 0)
    {
      this.value = initialValue;
    }

    public long Increment() => 
      global::System.Threading.Interlocked.Increment(ref value);

    public void TryIncrement(ref bool succeeded)
    {
      long current = this.value;
      while (true)
      {
        // A count of zero stays zero here, including a counter built with the default initial
        // value.
        if (current == 0L)
        {
          succeeded = false;
          break;
        }
        // Adds one only if the value is unchanged since it was read; otherwise it retries from the
        // value it observed.
        long observed = global::System.Threading.Interlocked.CompareExchange(ref this.value, current + 1L, current);
        if (observed == current)
        {
          succeeded = true;
          break;
        }
        current = observed;
      }
    }

    public long Decrement() => 
      global::System.Threading.Interlocked.Decrement(ref value);

    public long Count => 
      global::System.Threading.Interlocked.Read(ref value);
  }
}
