/*
 * Carries a progress update (integer Progress, image path, Vegas Timecode and refresh flag) to
 * ProgressEventHandler subscribers; only the four-argument constructor sets these read-only
 * properties.
 */
using System;
using Sony.Vegas;

namespace Presto
{
  public delegate void ProgressEventHandler( object sender, ProgressEventArgs args ) ;

  public class ProgressEventArgs : EventArgs
  {
    public ProgressEventArgs() : base() {}

    public ProgressEventArgs( int progress, string imagePath, Timecode currentTime, bool refreshImage ) : base()
    {
      Progress = progress ;
      ImagePath = imagePath ;
      CurrentTime = currentTime ;
      RefreshImage = refreshImage ;
    }

    public int Progress { get; private set; }
    public string ImagePath { get; private set; }
    public Timecode CurrentTime { get; private set; }
    public bool RefreshImage { get; private set; }

    /// <summary>
    /// Neither constructor sets these public fields, so they start at 0.0.
    /// </summary>
    public double progress = 0.0 ;
    public double remaining = 0.0 ;
  } ;

}
