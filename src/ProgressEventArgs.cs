using System;

namespace Presto
{
  public delegate void ProgressEventHandler( object sender, ProgressEventArgs args ) ;

  public class ProgressEventArgs : EventArgs
  {
    public ProgressEventArgs() : base() {}

    /// <summary>
    /// Public fields, zero until the raiser sets them.
    /// </summary>
    public double progress = 0.0 ;
    public double remaining = 0.0 ;
  } ;

}
