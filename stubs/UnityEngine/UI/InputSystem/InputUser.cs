// Stand-in for UnityEngine.InputSystem.Users.InputUser: a plain stand-in, not Unity's code. No user is ever paired.
namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
    }
}
