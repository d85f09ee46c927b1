/*
 * Numbers each failure the audio recorder reports, from general, OK, playback and recording
 * failures through wake lock, pause, resume, file deletion, length monitoring and unsupported
 * formats, as the consecutive codes 7209 to 7219.
 */
namespace Aldator.ConnectMobile4.Multimedia
{
    /// <summary>
    /// Alert codes raised by the audio recorder.
    /// </summary>
    public enum AlertErrorID
    {
        RecordAudio_GeneralFailure = 7209,
        RecordAudio_ClickOKFailure = 7210,
        RecordAudio_PlaybackFailure = 7211,
        RecordAudio_StopRecordingFailure = 7212,
        RecordAudio_ReleaseWakeLockFailure = 7213,
        RecordAudio_StartRecordingAudioFailure = 7214,
        RecordAudio_PauseFailure = 7215,
        RecordAudio_ResumeFailure = 7216,
        RecordAudio_QuitDeleteFileFailure = 7217,
        RecordAudio_AudioLengthMonitorFailure = 7218,
        RecordAudio_UnsupportedAudioFormat = 7219
    }
}
