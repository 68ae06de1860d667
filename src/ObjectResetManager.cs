/*
 * Snapshots the world position and rotation of every object listed by the AllObjectList on the
 * scene object named Initialized. When the reset key is pressed or ResetAllObjects is called, it
 * teleports each object back. ResetAllObjects first halts any VehicleController, then moves the
 * object while its Rigidbody is kinematic. It then stops the two AI cars, reinitializes the
 * traffic light and timer, re-enables the main car and clears the collision and violation
 * counters.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectResetManager : MonoBehaviour
{
    [SerializeField] private KeyCode resetKey = KeyCode.R;

    // 각 오브젝트의 초기 위치와 회전값 저장을 위한 사전
    private Dictionary<GameObject, TransformData> initialTransforms = new Dictionary<GameObject, TransformData>();

    // Transform 정보를 저장하기 위한 구조체
    private struct TransformData
    {
        public Vector3 position;
        public Quaternion rotation;

        /// <summary>
        /// Captures world-space values, which ResetAllObjects writes back through
        /// transform.position and transform.rotation.
        /// </summary>
        public TransformData(Transform transform)
        {
            position = transform.position;
            rotation = transform.rotation;
        }
    }

    private void Awake()
    {
        // Depends on a scene object named exactly Initialized that carries AllObjectList; running
        // in Awake takes the snapshot before Start methods run.
        var objList = GameObject.Find("Initialized").GetComponent<AllObjectList>();

        foreach (GameObject obj in objList.GetAllObjects())
        {
            // 초기 위치와 회전값 저장
            initialTransforms[obj] = new TransformData(obj.transform);
        }

        Debug.Log($"저장된 오브젝트 수: {initialTransforms.Count}");
    }

    void Update()
    {
        if (Input.GetKeyDown(resetKey))
        {
            ResetAllObjects();
        }
    }

    public void ResetAllObjects()
    {
        int resetCount = 0;

        // 각 오브젝트의 위치와 회전값 초기화
        foreach (var pair in initialTransforms)
        {
            GameObject obj = pair.Key;
            TransformData initialData = pair.Value;

            // Entries for objects destroyed since Awake compare equal to null in Unity, so they
            // are skipped and not counted.
            if (obj != null)
            {
                // 차량 컨트롤러가 있다면 정지
                var vehicleController = obj.GetComponent<VehicleController>();
                // The car is brought to a halt before its body is teleported, so it is not still
                // driving when it reappears at its start pose.
                if (vehicleController != null)
                {
                    // 수동 조작 중이라면 모든 입력 해제
                    vehicleController.SetControl(0f, 0f, false);
                    // 즉시 업데이트하여 차량 움직임 멈추게 함
                    vehicleController.ManualUpdate();
                    // 긴급 정지 - 모든 휠 콜라이더 속도 0으로 설정
                    vehicleController.EmergencyStop();
                }

                // 물리 연산 영향을 받지 않도록 Rigidbody 처리
                Rigidbody rb = obj.GetComponent<Rigidbody>();

                Debug.Log($"오브젝트: {obj.name}, Rigidbody: {rb != null}, 위치: {initialData.position}, 회전: {initialData.rotation}");
                if (rb != null)
                {
                    // 키네마틱 상태를 잠시 켜서 물리 영향 없이 위치 설정
                    bool wasKinematic = rb.isKinematic;
                    bool hadGravity = rb.useGravity;
                    // Saved so that the temporary kinematic, gravity-free and unconstrained state
                    // is undone exactly once the move is done.
                    RigidbodyConstraints originalConstraints = rb.constraints;

                    // 물리 연산 일시 중단
                    rb.isKinematic = true;
                    rb.useGravity = false;
                    rb.constraints = RigidbodyConstraints.None;

                    // 위치와 회전 설정
                    obj.transform.position = initialData.position;
                    obj.transform.rotation = initialData.rotation;

                    // 원래 설정 복원
                    rb.constraints = originalConstraints;
                    rb.useGravity = hadGravity;
                    rb.isKinematic = wasKinematic;

                    // 물리 속성 초기화 (키네마틱 상태에서 쓴 속도는 무시되므로 복원 후에)
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
                else
                {
                    // Rigidbody가 없는 오브젝트는 간단하게 위치 설정
                    obj.transform.position = initialData.position;
                    obj.transform.rotation = initialData.rotation;
                }

                // Counts only objects that still exist, so the final log can report fewer than the
                // count logged in Awake.
                resetCount++;
            }
        }

        // These lookups rely on exact scene object names and are searched again on every reset.
        var aiVehicle1 = GameObject.Find("Car-AI-1").GetComponent<ObjectTriggerVehicleMovement>();
        if (aiVehicle1 != null)
        {
            Debug.Log($"AI 차량 {aiVehicle1.name} 초기화");
            aiVehicle1.StopVehicleMovement();
        }

        var aiVehicle2 = GameObject.Find("Car-AI-2").GetComponent<ObjectTriggerVehicleMovement>();
        if (aiVehicle2 != null)
        {
            Debug.Log($"AI 차량 {aiVehicle2.name} 초기화");
            aiVehicle2.StopVehicleMovement();
        }

        var trafficLight = GameObject.Find("PREFAB_trafficLight-2B_1").GetComponent<TrafficLight>();
        if (trafficLight != null)
        {
            Debug.Log($"신호등 {trafficLight.name} 초기화");
            trafficLight.initLights();
        }

        var timer = GameObject.Find("start").GetComponent<SingleColliderTimer>();
        if (timer != null)
        {
            Debug.Log($"타이머 {timer.name} 초기화");
            timer.initTimer();
        }

        GameObject vehicleObject = GameObject.Find("Car");
        // Re-enables movement for the main car, the object named Car.
        vehicleObject.GetComponent<VehicleController>().vehicleMove = true;

        var collisionDetector = vehicleObject.GetComponentInChildren<CollisionDetector>();
        if (collisionDetector != null)
        {
            Debug.Log($"차량 {collisionDetector.name} 초기화");
            collisionDetector.ResetStatistics();
        }
        
        var trafficViolationDetector = GameObject.Find("TrafficSignCheck").GetComponent<TrafficViolationDetector>();
        if (trafficViolationDetector != null)
        {
            Debug.Log($"신호위반 {trafficViolationDetector.name} 초기화");
            trafficViolationDetector.ResetViolationCounters();
        }

        Debug.Log($"총 {resetCount}개 오브젝트 위치 초기화 완료");
    }
}
