using System;

namespace Presto
{
  /// <summary>
  /// Carries no data; handlers learn only that the layout changed.
  /// </summary>
  public delegate void LayoutUpdateEventHandler( object sender, LayoutUpdateEventArgs args ) ;

  public class LayoutUpdateEventArgs : EventArgs
  {
    public LayoutUpdateEventArgs() : base() {}

  } ;

}
