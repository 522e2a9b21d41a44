// Stand-in for UnityEngine.InputSystem.Gamepad: a plain stand-in, not Unity's code. No gamepad is ever connected.
namespace UnityEngine.InputSystem
{
    public abstract class Gamepad
    {
        public static Gamepad current { get; }

        public abstract void SetMotorSpeeds(float lowFrequency, float highFrequency);
    }
}
