using System;

namespace Presto
{
  /// <summary>
  /// Tells handlers that the layout changed; RestoreKeyframes asks them to restore the presenter keyframes too.
  /// </summary>
  public delegate void LayoutUpdateEventHandler( object sender, LayoutUpdateEventArgs args ) ;

  public class LayoutUpdateEventArgs : EventArgs
  {
    public LayoutUpdateEventArgs() : base() {}

    public LayoutUpdateEventArgs( bool restoreKeyframes ) : base() { RestoreKeyframes = restoreKeyframes ; }

    public bool RestoreKeyframes { get; private set; }
  } ;

}
