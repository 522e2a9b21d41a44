// Stand-in for DeAudio's enums (DG.DeAudio): a plain stand-in, not Demigiant's code.
namespace DG.DeAudio
{
    public enum DeAudioGroupId
    {
        Music,
        FX,
        Ambient,
        UI_Major,
        UI_Minor,
        CreatureAttack,
        CreatureSpecial,
        CreatureVoice
    }

    public enum FadeBehaviour
    {
        Stop
    }
}
