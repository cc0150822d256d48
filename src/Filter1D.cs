/*
 * Smooths a series of doubles with a median taken over a window centred on each sample. The three
 * methods differ only in how that median becomes the output. The window is seeded around index 0,
 * padded past either end with the first or last sample, then shifted left one slot per step as the
 * next sample is appended. A sorted copy yields the median, so the window itself keeps its time
 * order for shifting. src must be non-empty, since seeding reads src[0].
 */
using System;

namespace Presto
{
  public class Filter1D
  {
    public static double[] median( double[] src, int window_size )
    {
      double[] dest = new double[src.Length] ;
      // An odd window_size such as 5 gives half_window 2, a window filled at indices 0..4, and the
      // median at sorted index 2.
      int half_window = window_size / 2 ;

      double[] window = new double[window_size] ;

      // initialize the window
      for (int wi = -half_window ; wi <= half_window ; wi++ )
      {
        // With src [3,7,1] and size 5 the seed is [3,3,3,7,1]: the slots at or left of centre hold
        // src[0].
        if ( wi <= 0 ) window[wi+half_window] = src[0] ;
        else if ( wi < src.Length ) window[wi+half_window] = src[wi] ;
        else window[wi+half_window] = src[src.Length-1] ;
      }

      double[] temp = new double[window_size] ;

      // The test xx+1 < src.Length-half_window is the same as xx+1+half_window < src.Length; once
      // the next sample would fall past the end, the last value is repeated.
      for (int xx = 0 ; xx < src.Length ; xx++)
      {
        window.CopyTo(temp,0) ;
        Array.Sort<double>(temp) ;
        dest[xx] = temp[half_window] ;

        // --- INSERT INTO WINDOW WITH LEFT SHIFTS ---
        Array.Copy(window,1,window,0,window_size-1) ;

        // insert next
        if ( xx+1 < (src.Length - half_window) ) window[window_size-1] = src[xx+1+half_window] ;
        else window[window_size-1] = src[src.Length-1] ;
      }

      return dest ;
    }


    public static double[] adjusted_median( double[] src, int window_size )
    {
      double[] dest = new double[src.Length] ;
      int half_window = window_size / 2 ;

      double[] window = new double[window_size] ;

      // initialize the window
      for (int wi = -half_window ; wi <= half_window ; wi++ )
      {
        if ( wi <= 0 ) window[wi+half_window] = src[0] ;
        else if ( wi < src.Length ) window[wi+half_window] = src[wi] ;
        else window[wi+half_window] = src[src.Length-1] ;
      }

      double[] temp = new double[window_size] ;

      for (int xx = 0 ; xx < src.Length ; xx++)
      {
        window.CopyTo(temp,0) ;
        Array.Sort<double>(temp) ;
        // window[half_window] is always the current sample src[xx], so the output averages it with
        // the median; a median of 4 and a sample of 10 give 7.
        dest[xx] = ( temp[half_window] + window[half_window] ) / 2.0 ;

        // --- INSERT INTO WINDOW WITH LEFT SHIFTS ---
        Array.Copy(window,1,window,0,window_size-1) ;

        // insert next
        if ( xx+1 < (src.Length - half_window) ) window[window_size-1] = src[xx+1+half_window] ;
        else window[window_size-1] = src[src.Length-1] ;
      }

      return dest ;
    }

    public static double[] limited_median( double[] src, int window_size, double[] width, double scale )
    {
      double[] dest = new double[src.Length] ;
      int half_window = window_size / 2 ;

      double[] window = new double[window_size] ;

      // initialize the window
      for (int wi = -half_window ; wi <= half_window ; wi++ )
      {
        if ( wi <= 0 ) window[wi+half_window] = src[0] ;
        else if ( wi < src.Length ) window[wi+half_window] = src[wi] ;
        else window[wi+half_window] = src[src.Length-1] ;
      }

      double[] temp = new double[window_size] ;

      for (int xx = 0 ; xx < src.Length ; xx++)
      {
        window.CopyTo(temp,0) ;
        Array.Sort<double>(temp) ;

        double med = temp[half_window] ;
        // width needs one entry per sample. With median 5, sample 9, width 2 and scale 1.5, the
        // gap of 4 is not below 3, so 9 is kept.
        if ( Math.Abs(med-src[xx]) < width[xx] * scale ) dest[xx] = med ;
        else dest[xx] = src[xx] ;

        // --- INSERT INTO WINDOW WITH LEFT SHIFTS ---
        Array.Copy(window,1,window,0,window_size-1) ;

        // insert next
        if ( xx+1 < (src.Length - half_window) ) window[window_size-1] = src[xx+1+half_window] ;
        else window[window_size-1] = src[src.Length-1] ;
      }

      return dest ;
    }

  }
}
