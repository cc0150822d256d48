/*
 * Declares P/Invoke bindings to the native FaceDetectLib.dll; with no EntryPoint given, each
 * static extern binds to the export of the same name. Paths and messages cross as byte arrays
 * marshalled with a fixed 512-element count, so callers pass encoded bytes rather than .NET
 * strings, and InitLogging alone takes a string, sent as a null-terminated wide string. The class
 * holds no fields, so any state linking the video, cascade and model calls lives in the native
 * library.
 */
using System.Runtime.InteropServices;

namespace Presto
{
  static class FaceDetectDLL
  {
    /// <summary>
    /// A bool return uses default marshalling, read as a 4-byte Win32 BOOL where any nonzero value
    /// is true.
    /// </summary>
    [DllImport("FaceDetectLib.dll")]
    public static extern bool OpenVideoFile( [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] frame_path ) ;

    [DllImport("FaceDetectLib.dll")]
    public static extern void CloseVideoFile() ;

    [DllImport("FaceDetectLib.dll")]
    public static extern bool InitCascade( [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] cascade_path ) ;

    [DllImport("FaceDetectLib.dll")]
    public static extern int GetNumModels() ;

    /// <summary>
    /// SizeParamIndex=2 makes the marshaller take the array length from max_name_len, and In,Out
    /// copies the name the native side writes back into name_string; max_name_len 64 marshals 64
    /// bytes.
    /// </summary>
    [DllImport("FaceDetectLib.dll")]
    public static extern void GetModelName( [In, MarshalAs(UnmanagedType.I4)] int model_id, [In,Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte[] name_string, [In, MarshalAs(UnmanagedType.I4)] int max_name_len ) ;

    [DllImport("FaceDetectLib.dll")]
    public static extern bool SelectModel( [In, MarshalAs(UnmanagedType.I4)] int model_id ) ;

    [DllImport("FaceDetectLib.dll")]
    public static extern void ResetModel() ;

    [DllImport("FaceDetectLib.dll")]
    public static extern int SaveModel( [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] model_path ) ;

    [DllImport("FaceDetectLib.dll")]
    public static extern int LoadModel( [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] model_path ) ;

    [DllImport("FaceDetectLib.dll")]
    public static extern void SetDetectionParams( [In, MarshalAs(UnmanagedType.R4)] float roi_x, [In, MarshalAs(UnmanagedType.R4)] float roi_y,
                                                     [In, MarshalAs(UnmanagedType.R4)] float roi_width, [In, MarshalAs(UnmanagedType.R4)] float roi_height, [In, MarshalAs(UnmanagedType.I4)] int flags ) ;

    [DllImport("FaceDetectLib.dll")]
    public unsafe static extern int FaceDetect( [In, MarshalAs(UnmanagedType.I4)] int frame_index, [In, MarshalAs(UnmanagedType.Bool)] bool model_ready, [In, MarshalAs(UnmanagedType.R8)] double min_object_size,
                                                [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] output_image_path, byte[] detection_results,
                                                [In, MarshalAs(UnmanagedType.I4)] int max_results_len ) ;

    /// <summary>
    /// mask_type is marshalled as I1, so the 2-byte UTF-16 char reaches the native side narrowed to
    /// a single byte.
    /// </summary>
    [DllImport("FaceDetectLib.dll")]
    public static extern int MakeMask([In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=512)] byte[] mask_path, [In, MarshalAs(UnmanagedType.I4)] int width, [In, MarshalAs(UnmanagedType.I4)] int height, [In, MarshalAs(UnmanagedType.I1)] char mask_type ) ;

    [DllImport("FaceDetectLib.dll", CharSet = CharSet.Unicode)]
    public static extern int InitLogging( [In, MarshalAs(UnmanagedType.LPWStr)] string logPath );

    [DllImport("FaceDetectLib.dll", CharSet = CharSet.Unicode)]
    public static extern void LogString ( [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeConst = 512)] byte[] message ) ;

    /// <summary>
    /// Out makes the marshaller copy the contents of the 1024-byte buffer back into
    /// lastErrorMessage after the call returns.
    /// </summary>
    [DllImport("FaceDetectLib.dll")]
    public static extern int DaysLeft ( [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeConst = 1024)] byte[] lastErrorMessage ) ;

  }
}
