// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// the callbacks the serializer makes around saving and loading an object's fields.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
