/*
 * Declares P/Invoke bindings to the native FeaturePtsLib.dll, each bound to the export of its own
 * name. OpenVideoFile, CloseVideoFile and ResetModel share names with FaceDetectDLL but reach this
 * separate library. Paths cross as byte arrays marshalled with a fixed count of 512.
 */
using System.Runtime.InteropServices;

namespace Presto
{
  static class FeaturePtsDLL
  {
    [DllImport("FeaturePtsLib.dll")]
    public static extern int GenerateFeaturePts([In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] image_path, [In, MarshalAs(UnmanagedType.I4)] int analysis_height ) ;

    [DllImport("FeaturePtsLib.dll")]
    public static extern bool OpenVideoFile( [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] frame_path ) ;

    [DllImport("FeaturePtsLib.dll")]
    public static extern void CloseVideoFile() ;

    [DllImport("FeaturePtsLib.dll")]
    public static extern void ResetModel() ;

    /// <summary>
    /// Indices, analysis_height and search_length go as 4-byte ints, and image_path goes as a
    /// 512-byte array; the int result comes back unchanged.
    /// </summary>
    [DllImport("FeaturePtsLib.dll")]
    public static extern int TryRegisterFrame( [In, MarshalAs(UnmanagedType.I4)] int frame_index, [In, MarshalAs(UnmanagedType.I4)] int analysis_height,
                                               [In, MarshalAs(UnmanagedType.I4)] int first_slide_index, [In, MarshalAs(UnmanagedType.I4)] int search_length,
                                               [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] image_path ) ;

    [DllImport("FeaturePtsLib.dll")]
    public static extern void ClearSlides() ;

    [DllImport("FeaturePtsLib.dll")]
    public static extern int MatchFrameToSlide( [In, MarshalAs(UnmanagedType.I4)] int frame_index, [In, MarshalAs(UnmanagedType.I4)] int current_slide_index,
                                                  [In, MarshalAs(UnmanagedType.I4)] int analysis_height ) ;

  }
}
