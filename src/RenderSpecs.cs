/*
 * Holds a frame size and pixel aspect ratio as an immutable value that compares by value. Sizes
 * must match exactly, while aspect ratios closer than 0.001 count as equal. The typed Equals holds
 * that rule, and the object override and the == and != operators all route to it.
 */
using System;
using System.Drawing;

namespace Presto
{
    public class RenderSpecs : IEquatable<RenderSpecs>
    {
        public Size Resolution { get; private set; }
        public double PixelAspectRatio { get; private set; }

        public RenderSpecs (int width, int height, double pixel_aspect_ratio)
        {
            Resolution          = new Size (width, height);
            PixelAspectRatio    = pixel_aspect_ratio;
        }

        public bool Equals (RenderSpecs r)
        {
            // Example: aspect ratios 1.0 and 1.0009 match, but 1.0 and 1.001 do not; a null
            // argument gives false.
            return ! ReferenceEquals (r, null) && (Resolution == r.Resolution) && (Math.Abs (PixelAspectRatio - r.PixelAspectRatio) < 0.001);
        }

        public override int GetHashCode ()
        {
            // Equal specs may differ in aspect by up to 0.001, so only the size goes into the hash.
            return Resolution.GetHashCode ();
        }

        public override bool Equals (object obj)
        {
            // For null this falls to the base reference comparison, which is false for any
            // existing instance.
            if (obj == null)
                return base.Equals (obj);

            if (! (obj is RenderSpecs))
                return false;
            else
                return Equals (obj as RenderSpecs);
        }

        public static bool operator == (RenderSpecs spec1, RenderSpecs spec2)
        {
            // Two nulls are equal, and a null left side equals only a null right side; otherwise
            // the typed Equals decides, and it handles a null right side.
            return ReferenceEquals (spec1, null) ? ReferenceEquals (spec2, null) : spec1.Equals (spec2);
        }

        public static bool operator != (RenderSpecs spec1, RenderSpecs spec2)
        {
            return ! (spec1 == spec2);
        }
    }
}
