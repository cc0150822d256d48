/*
 * Adds two static helpers to the wizard control: a test for an audio track holding at least one
 * event, and a fixed GUID kept in m_slide_guid.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Sony.Vegas;


namespace Presto
{
    public partial class PrestoWizard : UserControl
    {
        private static bool IsAudioTrackWithAudio (Track t)
        {
            return t.IsAudio () && t.Events.Count > 0;
        }

        private static Guid m_slide_guid = new Guid ("{591EC5FB-6E98-4fb0-9AA2-4475AAC05793}");
    }
}
