namespace MELDEREL.Core.Helpers
{
  /// <summary>
  /// Helper that wraps objects with a front/back. First/second interpretation.
  /// </summary>
  class Swapable<T>
  {
    /// <summary>
    /// Owned observers.
    /// </summary>
    private T[] objects = new T[2];

    /// <summary>
    /// Front observer.
    /// </summary>
    private int current;

    /// <summary>
    /// First observer.
    /// </summary>
    public T First
    {
      // First and Second are fixed slots and do not change when Swap is called.
      get { return this.objects[0]; }
      set { this.objects[0] = value; }
    }

    /// <summary>
    /// Second observer.
    /// </summary>
    public T Second
    {
      get { return this.objects[1]; }
      set { this.objects[1] = value; }
    }

    /// <summary>
    /// Front observer.
    /// </summary>
    public T Front { get { return this.objects[this.current]; } }

    /// <summary>
    /// Back observer.
    /// </summary>
    public T Back { get { return this.objects[1 - this.current]; } }

    /// <summary>
    /// Swap observers.
    /// </summary>
    public void Swap()
    {
      // Switches between 0 and 1. Front and Back always refer to different slots.
      this.current = 1 - this.current;
    }
  }
}
