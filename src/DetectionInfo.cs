using System;
using System.Globalization;
using System.Linq;

namespace Presto
{
    /// <summary>
    /// One face detection record, as text: space-separated invariant numbers
    /// "faces x y width height running_mean_size cormax" (written by the native detector; x, y are
    /// the face centre and width, height its size, as fractions of the frame; width 0 = no face),
    /// optionally followed by "x_filtered y_filtered width_filtered height_filtered keep
    /// presenter_only state" (keep and presenter_only 0/1, state the KeyframeState number).
    /// </summary>
    public class DetectionInfo : ICloneable
    {
        public enum KeyframeState { NotProcessed, NotDeleted, Culled, ManuallyDeleted, Layout }

        public bool IsValid { get; private set; }
        public int Faces { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public double Running_Mean_Size { get; private set; }
        public double CorMax { get; private set; }
        public double X_filtered { get; set; }
        public double Y_filtered { get; set; }
        public double Width_filtered { get; set; }
        public double Height_filtered { get; set; }
        public bool Keep { get; set; }
        public bool PresenterOnly { get; set; }
        public KeyframeState State { get; set; }

        /// <summary>
        /// IsValid is false unless the text holds 7 or 14 numbers.
        /// </summary>
        public DetectionInfo(string text)
        {
            string[] fields = (text ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] v = new double[fields.Length];
            bool ok = fields.Length == 7 || fields.Length == 14;
            for (int i = 0; ok && i < fields.Length; i++)
                ok = double.TryParse(fields[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
            if (!ok)
                return;

            Faces = (int)v[0];
            X = v[1];
            Y = v[2];
            Width = v[3];
            Height = v[4];
            Running_Mean_Size = v[5];
            CorMax = v[6];
            bool full = fields.Length == 14;
            X_filtered = full ? v[7] : X;
            Y_filtered = full ? v[8] : Y;
            Width_filtered = full ? v[9] : Width;
            Height_filtered = full ? v[10] : Height;
            Keep = full ? v[11] != 0 : true;
            PresenterOnly = full ? v[12] != 0 : false;
            State = full ? (KeyframeState)(int)v[13] : KeyframeState.NotProcessed;
            IsValid = true;
        }

        public override string ToString()
        {
            double[] v = { Faces, X, Y, Width, Height, Running_Mean_Size, CorMax, X_filtered, Y_filtered, Width_filtered, Height_filtered,
                           Keep ? 1 : 0, PresenterOnly ? 1 : 0, (int)State };
            return string.Join(" ", v.Select(d => d.ToString("0.#####", CultureInfo.InvariantCulture)));
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
