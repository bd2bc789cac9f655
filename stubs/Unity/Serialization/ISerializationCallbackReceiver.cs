// Stand-in for UnityEngine.ISerializationCallbackReceiver (Unity engine, not available here): called around JsonUtility writing and reading.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
