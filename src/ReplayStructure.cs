/*
 * Holds the serializable types that ReplayMaker writes as JSON and ReplayExcutor reads back: a
 * file header with an array of timestamped frames, each listing every recorded object's pose and
 * light index.
 */
using UnityEngine;

public class ReplayStructure
{
    // 리플레이를 위한 데이터 구조체
    [System.Serializable]
    public class ReplayFile
    {
        public int version;
        public float recordingDuration;
        public int framesCount;
        public int recordedObjectsCount;
        public GameStateFrame[] gameStateFrames;
    }

    /// <summary>
    /// Not marked serializable and not part of ReplayFile, so it never appears in the replay JSON.
    /// </summary>
    public class ObjectOriginalState
    {
        public Vector3 originalPosition;
        public Quaternion originalRotation;
        public bool hasTrafficLight = false;
        public int lightIndex = -1;
    }

    // 리플레이를 위한 프레임
    [System.Serializable]
    public struct GameStateFrame
    {
        public float timestamp;
        public ObjectState[] objectStates;
    }

    // 각 오브젝트의 프레임별 상태
    [System.Serializable]
    public struct ObjectState
    {
        public string objectName;
        public Vector3 position;
        public Quaternion rotation;
        /// <summary>
        /// Always written, and it stays 0 for objects without a traffic light.
        /// </summary>
        public int trafficLightIndex;
    }
}
