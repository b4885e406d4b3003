// Stand-in for FMOD's Unity integration: there is no sound device, so a one-shot prints which event plays where.
using UnityEngine;

namespace FMOD
{
    public struct GUID
    {
        public System.Guid Value;

        public override string ToString() => Value.ToString();
    }
}

namespace FMODUnity
{
    public struct EventReference
    {
        public string Path;
        public FMOD.GUID Guid;
    }

    public static class RuntimeManager
    {
        public static void PlayOneShot(EventReference eventReference, Vector3 position)
        {
            Debug.Log($"FMOD: {eventReference.Path} plays at {position}");
        }

        public static void PlayOneShot(FMOD.GUID guid, Vector3 position)
        {
            Debug.Log($"FMOD: {guid} plays at {position}");
        }
    }

    public class StudioListener : Behaviour
    {
    }
}
