// Stand-in for FMOD for Unity's FMODUnity.RuntimeManager, written for this .NET build.
// Any path gives a live instance, before or after banks load; banks load at once.
// Instances and LoadedBanks list everything created and loaded, for tests to read.
using System.Collections.Generic;
using FMOD.Studio;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static readonly List<EventInstance> Instances = new List<EventInstance>();
        public static readonly List<string> LoadedBanks = new List<string>();

        public static EventInstance CreateInstance(string path)
        {
            var instance = EventInstance.Create(path);
            Instances.Add(instance);
            return instance;
        }

        public static List<EventInstance> InstancesOf(string path) => Instances.FindAll(i => i.Path == path);

        public static Bus GetBus(string path) => new Bus(path);

        public static FMOD.Studio.System StudioSystem => default;

        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            if (!LoadedBanks.Contains(bankName)) LoadedBanks.Add(bankName);
        }

        public static bool AnyBankLoading() => false;
    }
}
